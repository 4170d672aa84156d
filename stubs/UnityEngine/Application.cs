// Stand-in for the game engine: Application (paths, platform, quitting, loading scenes, URLs,
// log callback) with the platform and language values.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		OSXWebPlayer = 3,
		WindowsWebPlayer = 5,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
		Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian,
		Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian,
		Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, Unknown
	}

	public enum UserAuthorization
	{
		WebCam = 1
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static bool isEditor
		{
			get { return false; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static RuntimePlatform platform
		{
			get
			{
				if (OperatingSystem.IsWindows())
					return RuntimePlatform.WindowsPlayer;
				if (OperatingSystem.IsMacOS())
					return RuntimePlatform.OSXPlayer;
				return RuntimePlatform.LinuxPlayer;
			}
		}

		public static string version
		{
			get
			{
				// the player's (the program that registered the scenes), also when a test host runs it
				Assembly a = EngineLoop.Player ?? Assembly.GetEntryAssembly();
				Version v = a == null ? null : a.GetName().Version;
				return v == null ? "0.0" : v.ToString();
			}
		}

		// The folder for the program's saved data: $GAME_DATA when set, else one under the home folder.
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("GAME_DATA");
				if (string.IsNullOrEmpty(path))
				{
					string home = Environment.GetEnvironmentVariable("HOME");
					if (string.IsNullOrEmpty(home))
						home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
					path = Path.Combine(home, ".game-data");
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		// The shipped folder beside the running program, else src/StreamingAssets of the source tree.
		public static string streamingAssetsPath
		{
			get { return ShippedFolder("StreamingAssets"); }
		}

		internal static string ShippedFolder(string name)
		{
			string beside = Path.Combine(AppContext.BaseDirectory, name);
			if (Directory.Exists(beside))
				return beside;
			for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
			{
				string candidate = Path.Combine(d.FullName, "src", name);
				if (Directory.Exists(candidate))
					return candidate;
			}
			return beside;
		}

		public static SystemLanguage systemLanguage
		{
			get
			{
				CultureInfo culture = CultureInfo.CurrentUICulture;
				if (culture.Name.Length == 0)
					return SystemLanguage.English;
				if (!culture.IsNeutralCulture && culture.Parent.Name.Length > 0)
					culture = culture.Parent;
				string english = culture.EnglishName;
				SystemLanguage lang;
				if (Enum.TryParse(english, out lang))
					return lang;
				return SystemLanguage.Unknown;
			}
		}

		// Ends the player's frame loop; the scripts get OnApplicationQuit at the end of the frame.
		public static void Quit()
		{
			EngineLoop.QuitRequested = true;
		}

		// Destroys the objects of the current scene (those not kept by DontDestroyOnLoad) at the
		// end of the frame, then runs the entry the player registered for that scene.
		public static void LoadLevel(string name)
		{
			EngineLoop.RequestLevel(name);
		}

		public static AsyncOperation LoadLevelAsync(string name)
		{
			return EngineLoop.RequestLevel(name);
		}

		// No browser here: the URL is printed.
		public static void OpenURL(string url)
		{
			Console.Out.WriteLine("OpenURL: " + url);
		}

		public static void RegisterLogCallback(LogCallback handler)
		{
			Debug.callback = handler;
		}

		// No window to capture: the screenshot is written as a blank image of the screen's size.
		public static void CaptureScreenshot(string filename)
		{
			Texture2D shot = new Texture2D(Screen.width, Screen.height);
			File.WriteAllBytes(filename, shot.EncodeToPNG());
		}

		// No camera or microphone is attached, so nothing is authorized.
		public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
		{
			AsyncOperation op = new AsyncOperation();
			EngineLoop.AddOperation(op);
			return op;
		}

	}
}
