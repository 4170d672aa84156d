/*
 * Reads or writes a named member of an object at run time, trying a public field first, then a
 * property, then a method. The actual access is delegated to AOTEmitter. Get returns null when the
 * source is null or no member matches.
 */
namespace ActionEngine {
	using System;
	using System.Reflection;

	[ActionExposed(CaptureAll = true)]
	public static class CoreReflection
	{
		public static object Get(object source, string field, int index = -1)
		{
			if (source == null)
			{
				return null;
			}
			CoreReflection.log.Debug("Getting " + @field + " from " + source.ToString());
			
			Type type = source.GetType();
			// A negative index means no index. Otherwise the index is passed along as a
			// one-element argument array.
			object[] parms = index < 0 ? null : new object[] { index };
			FieldInfo field2 = type.GetField(field);
			if (field2 != null)
			{
				return AOTEmitter.TryFastInvokeFieldGet(field2, source, parms);
			}
			PropertyInfo property = type.GetProperty(field);
			if (property != null)
			{
				return AOTEmitter.TryFastInvokePropertyGet(property, source, parms);
			}
			// Only a method with no parameters qualifies as a getter.
			MethodInfo method = type.GetMethod(field, Type.EmptyTypes);
			if (method != null)
			{
				return AOTEmitter.TryFastInvokeMethod(method, source, null);
			}
			return null;
		}

		public static void Set(object source, object value, string field, int index = -1)
		{
			Type type = source.GetType();
			object[] parms = (index < 0) ? null : new object[]
			{
				index
			};
			FieldInfo field2 = type.GetField(field);
			if (field2 != null)
			{
				AOTEmitter.TryFastInvokeFieldSet(field2, source, value, parms);
				return;
			}
			PropertyInfo property = type.GetProperty(field);
			if (property != null)
			{
				AOTEmitter.TryFastInvokePropertySet(property, source, value, parms);
				return;
			}
			// A setter method is found by name alone and called with value as its single argument.
			// If nothing matches, Set does nothing.
			MethodInfo method = type.GetMethod(field);
			if (method != null)
			{
				AOTEmitter.TryFastInvokeMethod(method, source, new object[]
				{
					value
				});
			}
		}

		private static ZENVORIA.Logging.ILog log = ZENVORIA.Logging.Logger.GetLogger("Action.Reflection");
    }
}
