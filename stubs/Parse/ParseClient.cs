// Stands in for the hosted backend SDK (Parse): where the backend's REST calls go.
using System;

namespace Parse
{
	public static class ParseClient
	{
		private static string serverURL;

		/// <summary>
		/// The REST base address ending in "/": PARSE_SERVER_URL when set, else the local store served
		/// on this machine.
		/// </summary>
		public static string ServerURL
		{
			get
			{
				if (serverURL == null)
				{
					string setting = Environment.GetEnvironmentVariable("PARSE_SERVER_URL");
					serverURL = string.IsNullOrEmpty(setting) ? LocalServer.Start() : setting.TrimEnd('/') + "/";
				}
				return serverURL;
			}
		}
	}
}
