using System;
using System.Collections;
using ZENVORIA.Json;

/// <summary>
/// One file of a manifest entry: where it lives locally, what it is called on the content server,
/// which development states it serves and the hash and version it was published with.
/// </summary>
public class FileEntry
{
    public string LocalFileName = string.Empty;
    public string ServerFileName = string.Empty;
    public string DevelopmentState = string.Empty;
    public string Hash = string.Empty;
    public string Version = string.Empty;
    public string FileSize = string.Empty;
    /// <summary>
    /// The directory LocalFileName is resolved against; files copied from the default data keep
    /// pointing there until a download replaces them.
    /// </summary>
    public string BaseLocation = string.Empty;

    /// <summary>
    /// Written for files that live in the shipped default data, wherever the game runs from.
    /// </summary>
    private const string DEFAULT_DATA_LOCATION = "@DefaultData";

    public FileEntry(FileEntry copy)
    {
        Copy(copy);
    }

    /// <summary>
    /// Reads one element of a manifest entry's "files" list; a file without its own baseLocation
    /// lives under the manifest's directory.
    /// </summary>
    public FileEntry(Hashtable json, string defaultBaseLocation)
    {
        LocalFileName = ReadString(json, "localFileName");
        ServerFileName = ReadString(json, "serverFileName");
        DevelopmentState = ReadString(json, "developmentState");
        Hash = ReadString(json, "hash");
        Version = ReadString(json, "version");
        FileSize = ReadString(json, "fileSize");
        BaseLocation = json.ContainsKey("baseLocation") ? ReadString(json, "baseLocation") : defaultBaseLocation;
        if (BaseLocation == DEFAULT_DATA_LOCATION)
        {
            BaseLocation = ContentManager.DefaultDataDirectory;
        }
        if (string.IsNullOrEmpty(ServerFileName))
        {
            ServerFileName = LocalFileName;
        }
    }

    public void Copy(FileEntry other)
    {
        LocalFileName = other.LocalFileName;
        ServerFileName = other.ServerFileName;
        DevelopmentState = other.DevelopmentState;
        Hash = other.Hash;
        Version = other.Version;
        FileSize = other.FileSize;
        BaseLocation = other.BaseLocation;
    }

    /// <summary>
    /// True when the states this file is published for share a bit with the mask. The state is
    /// written either as a number or as DevelopmentState names.
    /// </summary>
    public bool MatchesDevState(GolemArcana.DevelopmentState mask)
    {
        GolemArcana.DevelopmentState state;
        if (!Enum.TryParse<GolemArcana.DevelopmentState>(DevelopmentState, true, out state))
        {
            return false;
        }
        return (state & mask) != 0;
    }

    /// <summary>
    /// Files in the manifest's own directory are written without a location.
    /// </summary>
    public void AddToWriter(JsonWriter writer, string manifestBaseLocation)
    {
        writer.WriteObjectStart();
        writer.WriteObjectField("localFileName", LocalFileName);
        writer.WriteObjectField("serverFileName", ServerFileName);
        writer.WriteObjectField("developmentState", DevelopmentState);
        writer.WriteObjectField("hash", Hash);
        writer.WriteObjectField("version", Version);
        writer.WriteObjectField("fileSize", FileSize);
        if (BaseLocation == ContentManager.DefaultDataDirectory)
        {
            writer.WriteObjectField("baseLocation", DEFAULT_DATA_LOCATION);
        }
        else if (BaseLocation != manifestBaseLocation)
        {
            writer.WriteObjectField("baseLocation", BaseLocation);
        }
        writer.WriteObjectEnd();
    }

    private static string ReadString(Hashtable json, string key)
    {
        object value = json[key];
        if (value == null)
        {
            return string.Empty;
        }
        // Numbers arrive as double; whole numbers are kept without a decimal point.
        if (value is double)
        {
            return ((double)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        return value.ToString();
    }
}
