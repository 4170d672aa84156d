// Stand-in for the game engine: Mathf (float maths) and Random (the engine's random numbers).
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = (float)(Math.PI / 180.0);
		public const float Rad2Deg = (float)(180.0 / Math.PI);

		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static float Tan(float f) { return (float)Math.Tan(f); }
		public static float Atan(float f) { return (float)Math.Atan(f); }
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int value) { return Math.Abs(value); }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }
		public static float Exp(float power) { return (float)Math.Exp(power); }
		public static float Floor(float f) { return (float)Math.Floor(f); }
		// rounds half to even, as the engine does
		public static float Round(float f) { return (float)Math.Round(f); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
		public static float Sign(float f) { return f >= 0f ? 1f : -1f; }

		public static float Clamp(float value, float min, float max)
		{
			if (value < min)
				return min;
			return value > max ? max : value;
		}

		public static int Clamp(int value, int min, int max)
		{
			if (value < min)
				return min;
			return value > max ? max : value;
		}

		public static float Clamp01(float value)
		{
			return Clamp(value, 0f, 1f);
		}

		public static float Lerp(float a, float b, float t)
		{
			return a + (b - a) * Clamp01(t);
		}

		public static float LerpAngle(float a, float b, float t)
		{
			float d = Repeat(b - a, 360f);
			if (d > 180f)
				d -= 360f;
			return a + d * Clamp01(t);
		}

		public static float Repeat(float t, float length)
		{
			return Clamp(t - Floor(t / length) * length, 0f, length);
		}

		public static float DeltaAngle(float current, float target)
		{
			float d = Repeat(target - current, 360f);
			return d > 180f ? d - 360f : d;
		}

	}

	public static class Random
	{
		static int currentSeed = Environment.TickCount;
		/// <summary>
		/// The numbers come from System.Random, so a given seed gives a different sequence here
		/// than it does in Unity.
		/// </summary>
		static System.Random rng = new System.Random(currentSeed);

		// setting the seed restarts the sequence
		public static int seed
		{
			get { return currentSeed; }
			set
			{
				currentSeed = value;
				rng = new System.Random(value);
			}
		}

		// a float in [min, max] (both ends included)
		public static float Range(float min, float max)
		{
			return min + (float)rng.NextDouble() * (max - min);
		}

		// an int in [min, max) (max excluded); min when they are equal
		public static int Range(int min, int max)
		{
			if (max <= min)
				return min;
			return rng.Next(min, max);
		}

		public static float value
		{
			// NextDouble stays below 1, so 1 can come only from rounding in the cast to float;
			// Unity documents value as including 1.0.
			get { return (float)rng.NextDouble(); }
		}

	}
}
