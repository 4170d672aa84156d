// Stand-in for the game engine: WWW downloads (file:// reads the file, with the headers a web
// server sends, http(s) goes through HttpClient to the URL given), asset bundles read from a
// downloaded listing, and the web camera, of which there is none.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW
	{
		static readonly HttpClient client = new HttpClient();

		readonly Task task;
		byte[] data = new byte[0];
		string failure;
		Dictionary<string, string> headers = new Dictionary<string, string>();
		AssetBundle bundle;

		public WWW(string url) : this(url, null, null)
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			task = Task.Run(() => Fetch(url, postData, headers));
		}

		async Task Fetch(string url, byte[] postData, Dictionary<string, string> requestHeaders)
		{
			try
			{
				if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				{
					string path = Uri.UnescapeDataString(url.Substring("file://".Length));
					if (OperatingSystem.IsWindows() && path.StartsWith("/") && path.Length > 2 && path[2] == ':')
						path = path.Substring(1);
					if (!File.Exists(path))
					{
						failure = "Couldn't open file " + path;
						return;
					}
					data = File.ReadAllBytes(path);
					// the headers a static web server sends with a file, its ETag taken from the content
					headers = new Dictionary<string, string>
					{
						{ "STATUS", "HTTP/1.1 200 OK" },
						{ "CONTENT-LENGTH", data.Length.ToString() },
						{ "LAST-MODIFIED", File.GetLastWriteTimeUtc(path).ToString("R") },
						{ "ETAG", "\"" + Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant() + "\"" }
					};
					return;
				}
				using (HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url))
				{
					HttpContent content = null;
					if (postData != null)
					{
						content = new ByteArrayContent(postData);
						content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
						request.Content = content;
					}
					if (requestHeaders != null)
					{
						foreach (KeyValuePair<string, string> h in requestHeaders)
						{
							if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && content != null)
							{
								content.Headers.Remove(h.Key);
								content.Headers.TryAddWithoutValidation(h.Key, h.Value);
							}
						}
					}
					using (HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false))
					{
						Dictionary<string, string> got = new Dictionary<string, string>();
						got["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
						foreach (var h in response.Headers)
							got[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
						foreach (var h in response.Content.Headers)
							got[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
						headers = got;
						data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
						if (!response.IsSuccessStatusCode)
							failure = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				failure = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
		}

		public bool isDone
		{
			get { return task.IsCompleted; }
		}

		public float progress
		{
			// Jumps from 0 to 1 when the task ends, where Unity reports fractional progress during
			// the download.
			get { return task.IsCompleted ? 1f : 0f; }
		}

		void Wait()
		{
			task.Wait();
		}

		public string error
		{
			get
			{
				Wait();
				return failure;
			}
		}

		public byte[] bytes
		{
			get
			{
				Wait();
				return data;
			}
		}

		public int bytesDownloaded
		{
			get { return task.IsCompleted ? data.Length : 0; }
		}

		public string text
		{
			get
			{
				Wait();
				if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
					return Encoding.UTF8.GetString(data, 3, data.Length - 3);
				return Encoding.UTF8.GetString(data);
			}
		}

		public Dictionary<string, string> responseHeaders
		{
			get
			{
				Wait();
				return headers;
			}
		}

		// The downloaded listing read as an asset bundle (see AssetBundle).
		public AssetBundle assetBundle
		{
			get
			{
				if (bundle == null && string.IsNullOrEmpty(error))
					bundle = AssetBundle.FromListing(text);
				return bundle;
			}
		}

		public static string EscapeURL(string s)
		{
			if (s == null)
				return null;
			// form encoding: spaces become '+'
			return Uri.EscapeDataString(s).Replace("%20", "+");
		}

	}

	// A bundle of assets. The stand-in's bundle file is plain text, one "assetName=ResourcesPath"
	// line per asset; loading an asset loads that path through Resources.
	public class AssetBundle : Object
	{
		readonly Dictionary<string, string> paths = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		bool unloaded;

		internal static AssetBundle FromListing(string listing)
		{
			AssetBundle b = new AssetBundle();
			foreach (string raw in listing.Split('\n'))
			{
				string line = raw.Trim();
				int eq = line.IndexOf('=');
				if (line.Length == 0 || line.StartsWith("#") || eq <= 0)
					continue;
				b.paths[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
			}
			return b;
		}

		public Object Load(string name, Type type)
		{
			string path;
			if (unloaded || !paths.TryGetValue(name, out path))
				return null;
			return Resources.Load(path, type);
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			// The flag only stops further Load calls. The argument is ignored, whereas Unity,
			// given true, also destroys the objects already loaded.
			unloaded = true;
		}
	}

	public struct WebCamDevice
	{
		internal string deviceName;
		internal bool frontFacing;

		public string name { get { return deviceName; } }
		public bool isFrontFacing { get { return frontFacing; } }
	}

	// No camera is attached: the device list is empty and a texture never plays.
	public class WebCamTexture : Texture
	{
		Color32[] pixels;

		public WebCamTexture()
		{
			// until a camera delivers frames the texture is 16 by 16
			w = 16;
			h = 16;
			pixels = new Color32[w * h];
		}

		public WebCamTexture(string deviceName) : this()
		{
		}

		public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS) : this()
		{
		}

		public static WebCamDevice[] devices
		{
			get { return new WebCamDevice[0]; }
		}

		public bool isPlaying { get { return false; } }
		public int videoRotationAngle { get { return 0; } }
		public bool videoVerticallyMirrored { get { return false; } }

		public void Play()
		{
			Debug.LogError("Cannot start the web camera: no camera is attached.");
		}

		public void Pause()
		{
		}

		public void Stop()
		{
		}

		public Color32[] GetPixels32()
		{
			return (Color32[])pixels.Clone();
		}

	}
}
