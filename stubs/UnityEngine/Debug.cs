// Stand-in for the game engine: Debug (logging to the console) and the log callback.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Debug
	{
		internal static Application.LogCallback callback;

		static void Write(LogType type, object message, string stackTrace)
		{
			string text = message == null ? "Null" : message.ToString();
			if (type == LogType.Log)
				Console.Out.WriteLine(text);
			else
				Console.Error.WriteLine((type == LogType.Warning ? "Warning: " : type == LogType.Log ? "" : type + ": ") + text);
			Application.LogCallback cb = callback;
			if (cb != null)
				cb(text, stackTrace ?? Environment.StackTrace, type);
		}

		public static void Log(object message) { Write(LogType.Log, message, null); }
		public static void LogWarning(object message) { Write(LogType.Warning, message, null); }
		public static void LogError(object message) { Write(LogType.Error, message, null); }

		// the game's scripts also log errors through this name
		public static void Error(object message) { Write(LogType.Error, message, null); }

		public static void LogException(Exception exception)
		{
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
			Console.Error.WriteLine(exception.StackTrace);
		}

		/// <summary>
		/// This stub draws nothing; Unity draws the line in the editor's Scene view for the given
		/// duration.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
	}
}
