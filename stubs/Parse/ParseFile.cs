// Stands in for the hosted backend SDK (Parse): a file uploaded to the backend, kept in a folder
// beside the local store.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Parse
{
	public class ParseFile
	{
		private readonly byte[] data;

		public ParseFile(string name, byte[] data)
		{
			Name = name;
			this.data = data;
		}

		internal ParseFile(string name, Uri url)
		{
			Name = name;
			Url = url;
		}

		internal string Name { get; private set; }

		internal Uri Url { get; private set; }

		/// <summary>
		/// Stores the bytes under a new unique name, as the backend does, and sets Url to the stored file.
		/// </summary>
		public Task SaveAsync()
		{
			return ParseObject.Run(CancellationToken.None, () =>
			{
				if (data == null)
				{
					throw new InvalidOperationException("The file has no data to save.");
				}
				string folder = Path.Combine(LocalStore.Folder, "backend_files");
				Directory.CreateDirectory(folder);
				string stored = LocalStore.NewId(32) + "_" + Name;
				string path = Path.Combine(folder, stored);
				File.WriteAllBytes(path, data);
				Name = stored;
				Url = new Uri(path);
				return true;
			});
		}
	}
}
