// Stand-in for the game engine: game time, advanced by a fixed step each frame.
using System.Diagnostics;

namespace UnityEngine
{
	/// <summary>
	/// Advance adds a fixed 1/30 s per frame, where Unity measures deltaTime.
	/// </summary>
	public static class Time
	{
		const float Step = 1f / 30f;
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static float levelLoadTime;

		public static float time { get; private set; }
		public static float deltaTime { get { return Step; } }
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static int frameCount { get; private set; }
		public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }

		internal static void Advance()
		{
			time += deltaTime;
			frameCount++;
		}

		internal static void LevelLoaded()
		{
			levelLoadTime = time;
		}
	}
}
