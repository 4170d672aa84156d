using System;
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>
/// What this build is: the app's version, and the number, date and stamp of the game's own assembly.
/// </summary>
public static class AppVersionInfo
{
	private static Assembly Build
	{
		get { return typeof(AppVersionInfo).Assembly; }
	}

	public static string BundleVersion
	{
		get { return Application.version; }
	}

	public static string BuildNumber
	{
		get { return Build.GetName().Version.ToString(); }
	}

	public static string BuildDate
	{
		get { return File.GetLastWriteTimeUtc(Build.Location).ToString("yyyy-MM-dd HH:mm 'UTC'"); }
	}

	/// <summary>
	/// Differs for every build of the game's assembly.
	/// </summary>
	public static string BuildStamp
	{
		get { return Build.ManifestModule.ModuleVersionId.ToString("N").Substring(0, 8); }
	}
}
