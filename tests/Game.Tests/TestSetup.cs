using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The tests share the engine's objects, its frame loop and the backend's store: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	static class TestSetup
	{
		// Before any engine or backend call: the program's saved data goes to a fresh temp folder.
		[ModuleInitializer]
		internal static void Init()
		{
			string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			Environment.SetEnvironmentVariable("GAME_DATA", folder);
			AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
			{
				try
				{
					Directory.Delete(folder, true);
				}
				catch (IOException)
				{
				}
			};
		}

		private static bool booted;

		// The player's part, once for the process: the game's scenes and prefabs, and the first
		// scene, whose boot object puts up the managers and loads the main menu. False when the
		// game was already booted.
		internal static bool Boot()
		{
			if (booted)
			{
				return false;
			}
			booted = true;
			Scenes.Register();
			Scenes.LoadFirstScene();
			return true;
		}

		// Runs engine frames until the condition holds (false when it doesn't within the time).
		internal static bool RunFramesUntil(Func<bool> done, double seconds = 20)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(seconds);
			while (!done())
			{
				if (DateTime.UtcNow > end)
				{
					return false;
				}
				UnityEngine.EngineLoop.RunFrame();
				System.Threading.Thread.Sleep(1);
			}
			return true;
		}
	}
}
