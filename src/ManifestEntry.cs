using System.Collections;
using System.Collections.Generic;
using ZENVORIA.Json;

/// <summary>
/// One named piece of content (a golem, a scenario, a portrait...) with one file per development
/// state it is published for, keyed by that state.
/// </summary>
public class ManifestEntry
{
    public string FileName { get; private set; }
    /// <summary>
    /// The folder the content belongs to, e.g. "Golems" or "Scenarios".
    /// </summary>
    public string FileTag { get; private set; }
    public string FileSuffix { get; private set; }
    public Dictionary<string, FileEntry> SubEntries { get; private set; }

    public ManifestEntry(string fileName, string fileTag, string fileSuffix)
    {
        FileName = fileName;
        FileTag = fileTag;
        FileSuffix = fileSuffix;
        SubEntries = new Dictionary<string, FileEntry>();
    }

    public ManifestEntry(Hashtable json, string defaultBaseLocation)
        : this((string)json["fileName"], (string)json["fileTag"], (string)json["fileSuffix"])
    {
        ArrayList files = json["files"] as ArrayList;
        if (files != null)
        {
            foreach (Hashtable file in files)
            {
                AddNewSubEntry(new FileEntry(file, defaultBaseLocation));
            }
        }
    }

    /// <summary>
    /// A second file for the same development state replaces the first.
    /// </summary>
    public void AddNewSubEntry(FileEntry fileEntry)
    {
        SubEntries[fileEntry.DevelopmentState] = fileEntry;
    }

    /// <summary>
    /// The first file published for any state in the mask, or null.
    /// </summary>
    public FileEntry GetFileWithDevState(GolemArcana.DevelopmentState devStateMask)
    {
        foreach (KeyValuePair<string, FileEntry> kvp in SubEntries)
        {
            if (kvp.Value.MatchesDevState(devStateMask))
            {
                return kvp.Value;
            }
        }
        return null;
    }

    public void AddToWriter(JsonWriter writer, string manifestBaseLocation)
    {
        writer.WriteObjectStart();
        writer.WriteObjectField("fileName", FileName);
        writer.WriteObjectField("fileTag", FileTag);
        writer.WriteObjectField("fileSuffix", FileSuffix);
        writer.WriteObjectFieldName("files");
        writer.WriteArrayStart();
        foreach (KeyValuePair<string, FileEntry> kvp in SubEntries)
        {
            kvp.Value.AddToWriter(writer, manifestBaseLocation);
        }
        writer.WriteArrayEnd();
        writer.WriteObjectEnd();
    }
}
