using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using ZENVORIA.Json;
using ZENVORIA.Logging;

/// <summary>
/// A content manifest: its version and server etag, and one entry per piece of content keyed by
/// the entry's file name (the file name without extension). The text form is a JSON object
/// {"version", "etag", "entries": [{"fileName", "fileTag", "fileSuffix", "files": [...]}]}.
/// </summary>
public class Manifest
{
    /// <summary>
    /// The version a manifest gets when its text could not be read.
    /// </summary>
    public const string MANIFEST_ERROR = "MANIFEST_ERROR";

    private static ILog log = ZENVORIA.Logging.Logger.GetLogger("ContentManager.Manifest");

    public string BaseLocation { get; private set; }
    public string FileName { get; private set; }
    public string Version { get; set; }
    public string Etag { get; set; }
    public Dictionary<string, ManifestEntry> entries = new Dictionary<string, ManifestEntry>();

    /// <summary>
    /// Copies every entry and file of the source; the files keep the directories they live in.
    /// </summary>
    public Manifest(string baseLocation, string fileName, Manifest source)
    {
        BaseLocation = baseLocation;
        FileName = fileName;
        CopyBaseData(source);
        foreach (KeyValuePair<string, ManifestEntry> kvp in source.entries)
        {
            ManifestEntry entry = new ManifestEntry(kvp.Value.FileName, kvp.Value.FileTag, kvp.Value.FileSuffix);
            foreach (KeyValuePair<string, FileEntry> file in kvp.Value.SubEntries)
            {
                entry.AddNewSubEntry(new FileEntry(file.Value));
            }
            AddManifestEntry(entry);
        }
    }

    public Manifest(string baseLocation, string fileName, string json)
    {
        BaseLocation = baseLocation;
        FileName = fileName;
        Version = MANIFEST_ERROR;
        Etag = string.Empty;

        Hashtable table = null;
        try
        {
            table = fastJSON.JSON.Parse(json) as Hashtable;
        }
        catch (Exception e)
        {
            log.Error("Manifest " + fileName + " could not be parsed: " + e.Message);
        }
        if (table == null)
        {
            log.Error("Manifest " + fileName + " holds no manifest object");
            return;
        }

        Version = table["version"] == null ? MANIFEST_ERROR : Convert.ToString(table["version"], System.Globalization.CultureInfo.InvariantCulture);
        Etag = table["etag"] as string ?? string.Empty;
        ArrayList list = table["entries"] as ArrayList;
        if (list != null)
        {
            foreach (Hashtable entryJson in list)
            {
                AddManifestEntry(new ManifestEntry(entryJson, baseLocation));
            }
        }
    }

    /// <summary>
    /// Reads the manifest file in the directory and hands it to the callback; a file that cannot be
    /// read leaves the callback uncalled.
    /// </summary>
    public static IEnumerator LoadManifest(string directory, string fileName, Action<Manifest> onLoaded)
    {
        WWW www = new WWW(ContentManager.FileURLTo(Path.Combine(directory, fileName)));
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            log.Error("Unable to read manifest " + Path.Combine(directory, fileName) + ": " + www.error);
            yield break;
        }

        onLoaded(new Manifest(directory, fileName, www.text));
    }

    /// <summary>
    /// Takes over the version and etag of another manifest, leaving the entries alone.
    /// </summary>
    public void CopyBaseData(Manifest other)
    {
        Version = other.Version;
        Etag = other.Etag;
    }

    public void AddManifestEntry(ManifestEntry entry)
    {
        entries[entry.FileName] = entry;
    }

    public ManifestEntry GetManifestEntry(string key)
    {
        ManifestEntry entry;
        entries.TryGetValue(key, out entry);
        return entry;
    }

    /// <summary>
    /// The file of this manifest for the same content and development state, or null.
    /// </summary>
    public FileEntry GetMatchingFileEntry(FileEntry fileEntry)
    {
        ManifestEntry entry = GetManifestEntry(Path.GetFileNameWithoutExtension(fileEntry.LocalFileName));
        if (entry == null)
        {
            return null;
        }
        FileEntry match;
        entry.SubEntries.TryGetValue(fileEntry.DevelopmentState, out match);
        return match;
    }

    /// <summary>
    /// Drops the file for that content and state; an entry left without files goes too.
    /// </summary>
    public void RemoveFileEntry(FileEntry fileEntry)
    {
        string key = Path.GetFileNameWithoutExtension(fileEntry.LocalFileName);
        ManifestEntry entry = GetManifestEntry(key);
        if (entry == null)
        {
            log.Warn("No manifest entry to remove file " + fileEntry.LocalFileName + " from");
            return;
        }
        entry.SubEntries.Remove(fileEntry.DevelopmentState);
        if (entry.SubEntries.Count == 0)
        {
            entries.Remove(key);
        }
    }

    /// <summary>
    /// Writes the manifest as FileName under BaseLocation, each file with the directory it lives in.
    /// </summary>
    public void WriteManifest()
    {
        JsonWriter writer = new JsonWriter(pretty: true);
        writer.WriteObjectStart();
        writer.WriteObjectField("version", Version);
        writer.WriteObjectField("etag", Etag);
        writer.WriteObjectFieldName("entries");
        writer.WriteArrayStart();
        foreach (KeyValuePair<string, ManifestEntry> kvp in entries)
        {
            kvp.Value.AddToWriter(writer, BaseLocation);
        }
        writer.WriteArrayEnd();
        writer.WriteObjectEnd();
        writer.Flush();

        if (!Directory.Exists(BaseLocation))
        {
            Directory.CreateDirectory(BaseLocation);
        }
        File.WriteAllText(Path.Combine(BaseLocation, FileName), writer.ToString());
        writer.Close();
    }
}
