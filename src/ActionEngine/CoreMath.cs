/*
 * Evaluates comparisons and simple integer arithmetic as static helpers, with EvaluationType
 * choosing the operator. The integer and float comparisons handle all six operators and return
 * false for any other value. The boolean, string and enumeration comparisons act only on EqualTo
 * and NotEqualTo and treat any other operator as equality. The object comparison returns false for
 * any other operator. A shared logger records null operands and enum parse failures.
 */
namespace ActionEngine {
	using System;

	[ActionExposed(CaptureAll = true)]
	public static class CoreMath
	{
		[ActionCapture(Note = "Compare integers", Category = "Verb")]
		public static bool CompareIntegers(int a, int b, CoreMath.EvaluationType comparison)
		{
			switch (comparison)
			{
				case EvaluationType.EvaluationType_EqualTo:
					return a == b;
				case EvaluationType.EvaluationType_GreaterThan:
					return a > b;
				case EvaluationType.EvaluationType_GreaterThanEqualTo:
					return a >= b;
				case EvaluationType.EvaluationType_LessThan:
					return a < b;
				case EvaluationType.EvaluationType_LessThanEqualTo:
					return a <= b;
				case EvaluationType.EvaluationType_NotEqualTo:
					return a != b;
				default:
					return false;
			}
		}

		[ActionCapture(Note = "Compare floats", Category = "Verb")]
		public static bool CompareFloats(float a, float b, CoreMath.EvaluationType comparison)
		{
			switch (comparison)
			{
				case EvaluationType.EvaluationType_EqualTo:
					// Float == follows IEEE rules: NaN equals nothing, not even itself, so NaN
					// with EqualTo gives false and with NotEqualTo gives true.
					return a == b;
				case EvaluationType.EvaluationType_GreaterThan:
					return a > b;
				case EvaluationType.EvaluationType_GreaterThanEqualTo:
					return a >= b;
				case EvaluationType.EvaluationType_LessThan:
					return a < b;
				case EvaluationType.EvaluationType_LessThanEqualTo:
					return a <= b;
				case EvaluationType.EvaluationType_NotEqualTo:
					return a != b;
				default:
					return false;
			}
		}

		[ActionCapture(Note = "Compare booleans", Category = "Verb")]
		public static bool CompareBools(bool a, bool b, CoreMath.EvaluationType comparison)
		{
			// Any operator other than these two falls through to the equality test below, so
			// GreaterThan with true and true returns true.
			switch (comparison)
			{
				case EvaluationType.EvaluationType_EqualTo:
					return a == b;
				case EvaluationType.EvaluationType_NotEqualTo:
					return a != b;
			}

			return a == b;
		}

		[ActionCapture(Note = "Compare strings, Case sensitive or not", Category = "Verb")]
		public static bool CompareStrings(string a, string b, [System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(CoreMath.EvaluationType.EvaluationType_EqualTo)] CoreMath.EvaluationType comparison, bool caseInsensitive = false)
		{
			// string.Compare returns zero for equal strings, and two nulls also compare as equal;
			// the ignoreCase flag comes from caseInsensitive.
			int compareResult = string.Compare(a, b, caseInsensitive);
			switch (comparison)
			{
				case EvaluationType.EvaluationType_EqualTo:
					return compareResult == 0;
				case EvaluationType.EvaluationType_NotEqualTo:
					return compareResult != 0;
				default:
					return compareResult == 0;
			}
		}

		[ActionCapture(Note = "Compare objects", Category = "Verb")]
		public static bool CompareObjects(object a, object b, CoreMath.EvaluationType comparison)
		{
			bool result;
			bool negate;
			// A null on either side returns at once: EqualTo is true only when both are null, and
			// NotEqualTo only when exactly one is. Otherwise a.Equals(b) decides, negated for
			// NotEqualTo.
			switch (comparison)
			{
				case EvaluationType.EvaluationType_EqualTo:
					if (a == null)
					{
						CoreMath.log.Debug("CompareObjects: a is NULL");
						return b == null;
					}
					if (b == null)
					{
						CoreMath.log.Debug("CompareObjects: b is NULL");
						return a == null;
					}
					result = a.Equals(b);
					negate = false;
					break;
				case EvaluationType.EvaluationType_NotEqualTo:
					if (a == null)
					{
						CoreMath.log.Debug("CompareObjects: a is NULL");
						return b != null;
					}
					if (b == null)
					{
						CoreMath.log.Debug("CompareObjects: b is NULL");
						return a != null;
					}
					result = a.Equals(b);
					negate = true;
					break;
				default:
					return false;
			}

			bool retval = result;
			return (negate ? !retval : retval);
		}

		[ActionCapture(Note = "Compare Enumeration to String", Category = "Verb")]
		public static bool CompareEnumeration(object enumerationValue, string stringValue, CoreMath.EvaluationType comparison)
		{
			if (enumerationValue == null)
			{
				CoreMath.log.Debug("CompareEnumeration: enumerationValue is NULL");
				return false;
			}
			if (string.IsNullOrEmpty(stringValue))
			{
				CoreMath.log.Debug("CompareEnumeration: stringValue is NULL");
				return false;
			}
			
			Type type = enumerationValue.GetType();
			if (!type.IsEnum)
			{
				throw new ArgumentException("CompareEnumeration passed non Enumeration type " + type.Name + " with value " + enumerationValue.ToString());
			}

			// Enum.Parse here is case-sensitive and throws ArgumentException for a name that is
			// not in the enum, so "red" fails against a member named Red. It also accepts a
			// numeric string such as "2".
			object obj = Enum.Parse(type, stringValue);
			if (obj == null)
			{
				CoreMath.log.Error("CompareEnumeration: Couldn't parse stringValue " + stringValue);
				return false;
			}
			
			// Equals on two boxed members of the same enum compares their underlying values.
			bool equal = enumerationValue.Equals(obj);
			switch (comparison)
			{
				case EvaluationType.EvaluationType_EqualTo:
					return equal;
				case EvaluationType.EvaluationType_NotEqualTo:
					return !equal;
				default:
					return equal;
			}
		}

		[ActionCapture(Note = "Get a random number in a given range", Category = "Verb")]
		public static int GetRandomNumber(int min, int max)
		{
			// The integer overload of UnityEngine.Random.Range includes min and excludes max, so
			// (1, 6) yields 1 to 5.
			return UnityEngine.Random.Range(min, max);
		}

		public static int AddIntegers(int a, int b)
		{
			return a + b;
		}

		public static int SubtractIntegers(int a, int b)
		{
			return a - b;
		}

		public static int MultiplyIntegers(double a, double b)
		{
			// The product is computed as a double and the cast truncates toward zero: 2.5 × 3 =
			// 7.5 gives 7, and -7.5 gives -7.
			return (int)(a * b);
		}

		public static int DivideIntegers(int a, int b)
		{
			// A zero divisor yields 0 instead of throwing. Otherwise integer division truncates
			// toward zero, so -7 / 2 is -3.
			if (b == 0)
			{
				return 0;
			}
			return a / b;
		}

		public static void None()
		{
		}

		private static ZENVORIA.Logging.ILog log = ZENVORIA.Logging.Logger.GetLogger("Action.Math");

		public enum EvaluationType
		{
			EvaluationType_LessThan,
			EvaluationType_LessThanEqualTo,
			EvaluationType_EqualTo,
			EvaluationType_NotEqualTo,
			EvaluationType_GreaterThan,
			EvaluationType_GreaterThanEqualTo
		}
	}
}
