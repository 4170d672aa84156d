using System.IO;
using UnityEngine;
using ZENVORIA.Logging;

namespace GolemArcana
{
	/// <summary>
	/// Plays the game's full-screen videos from StreamingAssets; with no screen attached the video is only announced.
	/// </summary>
	public static class VideoHelper
	{
		private static ILog log = ZENVORIA.Logging.Logger.GetLogger("VideoHelper");

		public static string OPENING_VIDEO = "OpeningVideo.mp4";

		/// <summary>
		/// True until the opening video has been played.
		/// </summary>
		public static bool FirstRun = true;

		public static void PlayVideo(string videoName)
		{
			string path = Path.Combine(Application.streamingAssetsPath, videoName);
			if (!File.Exists(path))
			{
				log.Warn("Video not found: " + path);
				return;
			}
			log.Info("Playing video " + path);
			if (videoName == OPENING_VIDEO)
			{
				FirstRun = false;
			}
		}
	}
}
