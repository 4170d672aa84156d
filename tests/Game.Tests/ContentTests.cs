using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace Game.Tests
{
	// Content updates: the content server may be a folder laid out like the shipped content. A
	// newer manifest there, whose golem file changed, is downloaded and the main menu swaps the
	// new file in for the shipped one; a file that doesn't match its hash is not taken.
	public class ContentTests
	{
		[Fact]
		public void NewerContentFromAFolderServerIsDownloadedAndSwappedIn()
		{
			TestSetup.Boot();
			GameModelTests.LeaveGame();
			ContentManager content = LazySingletonBehavior<ContentManager>.Instance;

			// the server's folder: the shipped manifest one version on, its first golem changed
			string server = Path.Combine(Path.GetTempPath(), "content-server-" + Guid.NewGuid().ToString("N"));
			JsonObject manifest = (JsonObject)JsonNode.Parse(File.ReadAllText(Path.Combine(ContentManager.DefaultDataDirectory, "Manifest.txt")));
			string version = (int.Parse((string)manifest["version"]) + 1).ToString();
			manifest["version"] = version;
			JsonObject golem = null;
			foreach (JsonNode entry in (JsonArray)manifest["entries"])
			{
				if (golem == null && (string)entry["fileTag"] == "Golems")
				{
					golem = (JsonObject)entry["files"][0];
				}
			}
			string golemFile = (string)golem["serverFileName"];
			JsonNode golemData = JsonNode.Parse(File.ReadAllText(Path.Combine(ContentManager.DefaultDataDirectory, golemFile)));
			golemData["uiRep"]["name"] = "New " + (string)golemData["uiRep"]["name"];
			byte[] changed = Encoding.UTF8.GetBytes(golemData.ToJsonString());
			golem["hash"] = Convert.ToHexString(MD5.HashData(changed)).ToLowerInvariant();
			Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(server, golemFile)));
			// first the server's file differs from its hash in the manifest
			File.WriteAllBytes(Path.Combine(server, golemFile), Encoding.UTF8.GetBytes(golemData.ToJsonString() + " "));
			Directory.CreateDirectory(Path.Combine(server, "1.2.4"));
			File.WriteAllText(Path.Combine(server, "1.2.4", "Manifest.txt"), manifest.ToJsonString());

			Environment.SetEnvironmentVariable("GAME_CONTENT_SERVER", new Uri(server + "/").AbsoluteUri);
			try
			{
				Assert.True(TestSetup.RunFramesUntil(() => content.Ready && !content.IsDownloadDataRoutineRunning() && LazySingletonBehavior<UIManager>.Instance.GetFirstChild<MainMenuModuleV7>() != null), "main menu not ready");
				string shipped = content.RuntimeManifestVersion;
				content.DoContentUpdate();
				Assert.True(TestSetup.RunFramesUntil(() => content.ManagerStatus == "UNABLE TO DOWNLOAD ALL FILES NEEDED"), content.ManagerStatus);
				Assert.Equal(shipped, content.RuntimeManifestVersion);

				File.WriteAllBytes(Path.Combine(server, golemFile), changed);
				content.DoContentUpdate();
				Assert.True(TestSetup.RunFramesUntil(() => content.RuntimeManifestVersion == version && content.Ready), content.ManagerStatus);

				string url = content.GetJSONDataFileByName(Path.GetFileNameWithoutExtension(golemFile));
				Assert.StartsWith(ContentManager.FileURLTo(ContentManager.UpdatedDataDirectory), url);
				byte[] loaded = null;
				content.LoadContentAsync(url, (u, bytes) => loaded = bytes);
				Assert.True(TestSetup.RunFramesUntil(() => loaded != null));
				Assert.Equal(changed, loaded);
			}
			finally
			{
				// back to the shipped content for the other tests
				Environment.SetEnvironmentVariable("GAME_CONTENT_SERVER", null);
				TestSetup.RunFramesUntil(() => content.CanClearCachedData());
				content.ClearCachedData();
				Directory.Delete(server, true);
			}
		}
	}
}
