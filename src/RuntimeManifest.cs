using System;
using System.Collections.Generic;
using ZENVORIA.Logging;
using GolemArcana.Collections.Generic;
using GolemArcana;

/// <summary>
/// Merges a base manifest with an optional downloaded manifest into one lookup keyed by manifest
/// entry key, remembering which base directory each entry's files live under.
/// </summary>
public class RuntimeManifest
{
    /// <summary>
    /// Pairs a manifest entry with the directory its files are resolved against, so base and
    /// downloaded entries can share one dictionary.
    /// </summary>
    private class ManifestEntryContainer
    {
        public ManifestEntry entry;
        public string baseLocation = string.Empty;

        public ManifestEntryContainer(string baseLocation, ManifestEntry entry)
        {
            this.baseLocation = baseLocation;
            this.entry = entry;
        }
    }

    private static ILog log = Logger.GetLogger("ContentManager.RuntimeManifest");
    private Dictionary<string, ManifestEntryContainer> primaryEntries = new Dictionary<string, ManifestEntryContainer>();
    private Manifest defaultContentManifest;
    private Manifest downloadedContentManifest;

    public RuntimeManifest()
    {
    }

    /// <summary>
    /// Replaces every current entry with those of the given manifest and remembers it as the
    /// default to reset to; throws if the manifest lists the same key twice, because Add is used.
    /// </summary>
    public void ClearAndSetBase(Manifest baseManifest)
    {
        primaryEntries.Clear();

		foreach(KeyValuePair<string, ManifestEntry> kvp in baseManifest.entries)
		{
            primaryEntries.Add(kvp.Key, new ManifestEntryContainer(baseManifest.BaseLocation, kvp.Value));
		}

        defaultContentManifest = baseManifest;
    }

    /// <summary>
    /// A null manifest leaves the current state untouched; a second call first resets to the
    /// default manifest so entries from an earlier download do not linger.
    /// </summary>
    public void SetDownloadedContentManifest(Manifest secondaryContentManifest)
	{
        if (secondaryContentManifest == null)
            return;

        if (downloadedContentManifest != null)
        {
            //Reset to default content.
            ClearAndSetBase(defaultContentManifest);
        }

        // Must be stored before the merge loop because GetNewManifestForDownloadedStuff reads this
        // field later.
        downloadedContentManifest = secondaryContentManifest;
        
        foreach (KeyValuePair<string, ManifestEntry> kvp in secondaryContentManifest.entries)
        {
            ManifestEntryContainer entryContainer;
            // Keys already known keep their container, with a copy of its entry so the default
            // manifest stays as it was for the next reset; keys new to the download are added
            // with the download's base location.
            if (primaryEntries.TryGetValue(kvp.Key, out entryContainer))
            {
                ManifestEntry mergedEntry = new ManifestEntry(entryContainer.entry.FileName, entryContainer.entry.FileTag, entryContainer.entry.FileSuffix);
                foreach (KeyValuePair<string, FileEntry> defaultFileEntry in entryContainer.entry.SubEntries)
                {
                    mergedEntry.SubEntries[defaultFileEntry.Key] = defaultFileEntry.Value;
                }
                entryContainer.entry = mergedEntry;

                // The sub-entries are copied to a list first so the dictionary is not written to
                // while it is being enumerated.
                List<KeyValuePair<string, FileEntry>> tempFileEntryList = new List<KeyValuePair<string, FileEntry>>();
                foreach (KeyValuePair<string, FileEntry> secondaryFileEntry in kvp.Value.SubEntries)
                {
                    tempFileEntryList.Add(secondaryFileEntry);
                }

                // The values written back come from the downloaded entry, so its file entries replace
                // the existing ones; the base location moves to the downloaded manifest, and only if
                // the downloaded entry has at least one sub-entry.
                foreach (KeyValuePair<string, FileEntry> fileEntry in tempFileEntryList)
                {
                    entryContainer.baseLocation = secondaryContentManifest.BaseLocation;
                    entryContainer.entry.SubEntries[fileEntry.Key] = fileEntry.Value;
                }
            }
            else
            {
                primaryEntries[kvp.Key] = new ManifestEntryContainer(secondaryContentManifest.BaseLocation, kvp.Value);
            }
        }
    }

    public List<ManifestEntry> GetMissingOrDifferentFilesFrom(Manifest otherManifest)
    {
        return null;
    }

	/// <summary>
	/// Gets the files to download.
	/// </summary>
	/// <returns>The files to download.</returns>
	/// <param name="serverManifest">Server manifest.</param>
	public List<Pair<string, string>> GetFilesToDownload(Manifest serverManifest)
    {
        List<Pair<string, string>> files = new List<Pair<string, string>>();
        //Check if we have a current entry for this manifest entry tag.
        //If we don't add all of the files in this entry.
        //Otherwise do a more detailed check.
        //We only downlad files that are missing or that are DIFFERENT than the ones we already have.
        //So any files that are missing OR needs to be updated will be added to the download list.
        
        using (var e = serverManifest.entries.GetEnumerator())
        {
            while(e.MoveNext())
            {
                ManifestEntryContainer entryContainer;
                if (primaryEntries.TryGetValue(e.Current.Key, out entryContainer))
                {
                    var currentFileEntries = entryContainer.entry.SubEntries;
                    var newFileEntries = e.Current.Value.SubEntries;
                    
                    foreach (KeyValuePair<string, FileEntry> kvp in newFileEntries)
                    {
                        FileEntry fe;
                        if (currentFileEntries.TryGetValue(kvp.Key, out fe))
                        {
                            if (fe.Hash != kvp.Value.Hash)
                            {
                                var filePair = new Pair<string, string>(kvp.Value.ServerFileName, kvp.Value.LocalFileName);
                                files.Add(filePair);
                            }
                        }
                        else
                        {
                            var filePair = new Pair<string, string>(kvp.Value.ServerFileName, kvp.Value.LocalFileName);
                            files.Add(filePair);
                        }
                    }
                }
                else
                {
                    foreach (KeyValuePair<string, FileEntry> kvp in e.Current.Value.SubEntries)
                    {
                        var filePair = new Pair<string, string>(kvp.Value.ServerFileName, kvp.Value.LocalFileName);
                        files.Add(filePair);
                    }
                }
            }
        }

        return files;
    }

    //Given the server manifest figure out what we have for sure.
    //Basically the intersection of the two manifest files.
    public Manifest GetNewManifestForDownloadedStuff(Manifest serverManifest)
    {
        Manifest secondaryManifest = new Manifest(ContentManager.DownloadingDataDirectory, string.Empty);
        secondaryManifest.Etag = serverManifest.Etag;
        secondaryManifest.Version = serverManifest.Version;
        secondaryManifest.ProtocolNumber = serverManifest.ProtocolNumber;

        //We have downloaded files from uptyo patch N. 
        //If any of those downloaded manifest entry/file entry files don't match the ones in the new manifest that we just downloaded they need to be removed.
        //Get a manifest that
        //Only contains manifests and file entries that reside in both
        foreach(KeyValuePair<string, ManifestEntry> entry in downloadedContentManifest.entries)
        {
            //Normal case we've previously downloaded all of the content.
            //We diff the files that match this set in the download content directory. Keeping only the ones present in both.
            if (serverManifest.entries.ContainsKey(entry.Key))
            {
                // Keeps only the previously downloaded files whose entry and sub-entry keys both
                // still exist on the server; hashes are not compared in this pass.
                ManifestEntry secondaryManifestEntry = new ManifestEntry(entry.Value.FileName, entry.Value.FileTag, entry.Value.FileSuffix);
                ManifestEntry serverManifestEntry = serverManifest.entries[entry.Key];
                foreach (KeyValuePair<string, FileEntry> fileEntry in entry.Value.SubEntries)
                {
                    if (serverManifestEntry.SubEntries.ContainsKey(fileEntry.Key))
                    {
                        FileEntry fe = new FileEntry(fileEntry.Value);
                        secondaryManifestEntry.AddNewSubEntry(fe);
                    }
                }

                secondaryManifest.AddManifestEntry(secondaryManifestEntry);
            }
        }

        //Now we need to update the secondary manifest with... any missing stuff
        //OR any stuff that doesn't match (been updated) because those files are in the downloading directory existing.
        foreach (KeyValuePair<string, ManifestEntry> kvp in serverManifest.entries)
        {
            ManifestEntry currentEntry = null;
            ManifestEntryContainer entryContainer;
            if (primaryEntries.TryGetValue(kvp.Key, out entryContainer))
            {
                currentEntry = entryContainer.entry;
                var currentFileEntries = currentEntry.SubEntries;
                foreach (KeyValuePair<string, FileEntry> serverFileEntry in kvp.Value.SubEntries)
                {
                    bool update = false;
                    FileEntry fileEntry;
                    if (currentFileEntries.TryGetValue(serverFileEntry.Key, out fileEntry))
                    {
                        if (fileEntry.Hash != serverFileEntry.Value.Hash)
                        {
                            update = true;
                        }
                    }
                    else
                    {
                        update = true;
                    }

                    if (update)
                    {
                        AddOrUpdateFileEntryInSecondaryManifest(secondaryManifest, currentEntry, serverFileEntry.Value);
                    }
                }
            }
            else
            {
                // An entry unknown locally is copied whole; AddManifestEntry may throw or
                // overwrite if the first pass already added the same key, depending on its
                // implementation.
                ManifestEntry newEntry = new ManifestEntry(kvp.Value.FileName, kvp.Value.FileTag, kvp.Value.FileSuffix);
                foreach (KeyValuePair<string, FileEntry> serverFileEntry in kvp.Value.SubEntries)
                {
                    FileEntry fe = new FileEntry(serverFileEntry.Value);
                    newEntry.AddNewSubEntry(fe);
                }
                secondaryManifest.AddManifestEntry(newEntry);
            }
        }

        return secondaryManifest;
    }

    /// <summary>
    /// Looks the entry up by FileName and the file by DevelopmentState, so both keys must match how
    /// the secondary manifest's dictionaries are keyed. An existing file entry is updated in place;
    /// otherwise a copy is added.
    /// </summary>
    void AddOrUpdateFileEntryInSecondaryManifest(Manifest secondaryManifest, ManifestEntry currentEntry, FileEntry currentFileEntry)
    {
        ManifestEntry tempManifestEntry = null;

        if (secondaryManifest.entries.TryGetValue(currentEntry.FileName, out tempManifestEntry))
        {
            FileEntry entryToUpdate = null;

            if (tempManifestEntry.SubEntries.TryGetValue(currentFileEntry.DevelopmentState, out entryToUpdate))
            {
                entryToUpdate.Copy(currentFileEntry);
            }
            else
            {
                FileEntry fileEntry = new FileEntry(currentFileEntry);
                tempManifestEntry.AddNewSubEntry(fileEntry);
            }
        }
        else
        {
            ManifestEntry newEntry = new ManifestEntry(currentEntry.FileName, currentEntry.FileTag, currentEntry.FileSuffix);

            FileEntry fileEntry = new FileEntry(currentFileEntry);
            newEntry.AddNewSubEntry(fileEntry);
            secondaryManifest.AddManifestEntry(newEntry);
        }
    }

    /// <summary>
    /// Returns a file URL to the entry's first local file, or an empty string (with an error
    /// logged) when the key is unknown.
    /// </summary>
    public string GetFileLocation(string file)
    {
        ManifestEntryContainer ec = null;
        if (primaryEntries.TryGetValue(file, out ec))
        {
            return ContentManager.FileURLTo(System.IO.Path.Combine(ec.baseLocation, ec.entry.GetFirstLocalFile()));
        }

        log.Error("FILE NOT FOUND IN MANFIEST: " + file);
        return string.Empty;
    }

    /// <summary>
    /// Matching is by substring on the first local file name, not an exact tag or suffix; a null or
    /// empty tag or suffix matches everything. An empty list is returned, with an error logged,
    /// when nothing matches.
    /// </summary>
    public List<string> GetFilesByTagAndSuffix(string tag, string suffix)
    {        
        List<string> results = new List<string>();

        foreach (KeyValuePair<string, ManifestEntryContainer> kvp in primaryEntries)
        {
            ManifestEntryContainer ec = kvp.Value;
            string file = ec.entry.GetFirstLocalFile();

            if ((string.IsNullOrEmpty(tag) || file.Contains(tag)) && (string.IsNullOrEmpty(suffix) || file.Contains(suffix)))
            {
                string pathToFile = System.IO.Path.Combine(ec.baseLocation, file);
                pathToFile = ContentManager.FileURLTo(pathToFile);
                results.Add(pathToFile);
            }
        }
        
        if (results.Count == 0)
        {
            log.Error("NO RESULTS FOUND");
        }

        return results;
    }

    /// <summary>
    /// Returns the first file entry whose local file name appears anywhere in the URL, in
    /// dictionary order, so a short name contained in a longer one can match the wrong entry.
    /// Returns null when nothing matches.
    /// </summary>
    public FileEntry GetFileEntry(string url)
    {
        foreach (KeyValuePair<string, ManifestEntryContainer> kv in primaryEntries)
        {
            ManifestEntryContainer ec = kv.Value;
            Dictionary<string, FileEntry> fileEntries = ec.entry.SubEntries;
            if (fileEntries != null)
            {
                foreach (KeyValuePair<string, FileEntry> fileEntry in fileEntries)
                {
                    if (url.Contains(fileEntry.Value.LocalFileName))
                    {
                        return fileEntry.Value;
                    }
                }
            }
            else
            {
                log.Error("Sub Entries Not Found!");
            }
        }

        log.Error("FILE ENTRY DOES NOT EXIST!");
        return null;
    }

    /// <summary>
    /// True when the state shares at least one bit with the mask, e.g. a state of 0b0100 with a
    /// mask of 0b0110 loads, and a mask of 0 never loads.
    /// </summary>
    public bool ShouldLoad(DevelopmentState devState, int devStateMask)
    {
        DevelopmentState desiredDev = (DevelopmentState)devStateMask;
        return (devState & desiredDev) > 0;
    }
}
