/*
 * Tracks which content manifest the game loads files from, and keeps a writable copy of the
 * shipped content current with a content server. At start, GameStartRoutine loads the shipped
 * (primary) manifest, then loads or rebuilds the updated manifest, then launches
 * StartDownloadedDataRoutine. That routine fetches the server manifest, diffs it against the
 * updated manifest, downloads changed files into a staging directory, and holds a merged manifest
 * plus the file list as pending content. ContentStompRoutine, or OnQuitContentCopy when quitting,
 * later copies the staged files into the updated directory and swaps the merged manifest in.
 * Lookups go through ActiveManifest, which prefers the updated manifest, and progress text is
 * exposed through CurrentMessage for polling.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using ZENVORIA.Logging;
using GolemArcana;

/// <summary>
/// All state lives in fields. The asynchronous work runs as coroutines started on the
/// ContentManager singleton, so it runs on Unity's main thread one frame step at a time rather than
/// in parallel. Callers poll the ready and downloadRoutineRunning flags to learn which phase is
/// active.
/// </summary>
public class NewRuntimeManifest
{
    private bool ready = false; // (files are ready for loading) this gets us a consistent picture of our state after all the manifesting

    // manifest related
    private Manifest primaryManifest;
    /// <summary>
    /// Writable copy located in ContentManager.UpdatedDataDirectory; when non-null it wins over
    /// primaryManifest in ActiveManifest. StartDownloadedDataRoutine reads its Etag and Version
    /// without a null check, so it must be set before a download check begins.
    /// </summary>
    private Manifest updatedManifest;
    /// <summary>
    /// Set only when the shipped manifest could not be loaded, so PrimaryManifestError can report
    /// the failure even though primaryManifest stays null.
    /// </summary>
    private bool failedToLoadPrimary = false;

    // info passed to updated manifest
    private List<FileEntry> filesReadyForCopy;
    /// <summary>
    /// Merged manifest produced by a download check. It and filesReadyForCopy are set together and
    /// cleared together, and both must be non-null for a stomp to run.
    /// </summary>
    private Manifest downloadedManifest;

    // download related
    private bool downloadRoutineRunning = false;

    /// <summary>
    /// Human-readable progress text, overwritten at each step of the routines below so a UI can
    /// poll it instead of subscribing to events.
    /// </summary>
    private string currentMessage = string.Empty;

    private static ILog log = Logger.GetLogger("NewRuntimeManifest");

    public NewRuntimeManifest()
    {
    }

    /// <summary>
    /// False before start finishes and while downloaded files are being copied in; GameStartRoutine
    /// and both copy paths set it back to true when they end.
    /// </summary>
    public bool Ready { get { return ready; } }

    private bool PrimaryManifestAvailable
    {
        get
        {
            return (primaryManifest != null);
        }
    }

    private bool UpdatedManifestAvailable
    {
        get
        {
            return (updatedManifest != null);
        }
    }

    private bool DownloadedManifestAvailable
    {
        get
        {
            return (downloadedManifest != null);
        }
    }

    /// <summary>
    /// True only when a download check has staged files and built a merged manifest that has not
    /// yet been copied in or discarded.
    /// </summary>
    public bool DownloadedContentReady
    {
        get
        {
            return (filesReadyForCopy != null && downloadedManifest != null);
        }
    }

    // public for debugging
    public string CurrentMessage { get { return currentMessage; } }

    /// <summary>
    /// Dumps every state flag at warning level so it appears even when debug output is filtered; it
    /// only reads state.
    /// </summary>
    public void LogStatus()
    {
        log.Warn("PrimaryManifestAvailable = " + PrimaryManifestAvailable);
        log.Warn("UpdatedManifestAvailable = " + UpdatedManifestAvailable);
        log.Warn("DownloadedManifestAvailable = " + DownloadedManifestAvailable);
        log.Warn("DownloadedContentReady = " + DownloadedContentReady);
        log.Warn("filesReadyForCopy = " + (filesReadyForCopy != null));
        log.Warn("downloadedManifest = " + (downloadedManifest != null));
        log.Warn("ready = " + ready);
        log.Warn("CanClearCachedData() = " + CanClearCachedData());
        log.Warn("CanStartDownloadedDataRoutine = " + CanStartDownloadedDataRoutine);
    }

    public bool PrimaryManifestError
    {
        get
        {
            // Counts as an error both when loading produced no manifest and when a manifest loaded
            // but carries the MANIFEST_ERROR version marker.
            if (failedToLoadPrimary == true || (primaryManifest != null && primaryManifest.Version == "MANIFEST_ERROR"))
            {
                return (true);
            }

            return (false);
        }
    }

    // this is what you need to know for content to load
    public bool HasActiveManifest
    {
        // Same precedence as ActiveManifest but without logging. The lookup methods below
        // dereference ActiveManifest directly, so callers should check this first.
        get
        {
            if (updatedManifest != null)
            {
                return (true);
            }

            if (primaryManifest != null)
            {
                return (true);
            }

            return (false);
        }
    }

    private Manifest ActiveManifest
    {
        get
        {
            // The updated manifest is preferred because it reflects downloaded content. The
            // primary manifest is the fallback, and when neither exists the miss is logged and
            // null returned.
            if (updatedManifest != null)
            {
                return (updatedManifest);
            }

            if (primaryManifest != null)
            {
                return (primaryManifest);
            }

            log.Error("NO MANIFESTS AVAILABLE!");
            return (null);
        }
    }

    public string ActiveVersion
    {
        get
        {
            // Returns the MANIFEST_UNKNOWN marker instead of null so callers can show or compare
            // it without a null check.
            Manifest activeManifest = ActiveManifest;
            if (activeManifest != null)
            {
                return (activeManifest.Version);
            }

            return ("MANIFEST_UNKNOWN");
        }
    }

    // main game start process
    public IEnumerator OnContentManagerStart()
    {
        // Runs the start routine as a nested coroutine on the ContentManager instance, so the
        // caller's yield completes only when start has finished.
        yield return LazySingletonBehavior<ContentManager>.Instance.StartCoroutine(GameStartRoutine());
    }

    // this is kicked off by the content manager lazy getter
    private IEnumerator GameStartRoutine()
    {
        currentMessage = Localize.Strings.T("INITIALIZING GAME CONTENT");

        // The callback assigns primaryManifest. If the load hands back null or never calls back,
        // the check below treats the shipped content as missing.
        yield return LazySingletonBehavior<ContentManager>.Instance.StartCoroutine(Manifest.LoadManifest(ContentManager.DefaultDataDirectory, "Manifest.txt", (manifest) => { primaryManifest = manifest; }));

        if (!PrimaryManifestAvailable)
        {
            currentMessage = Localize.Strings.T("SYSTEM ERROR");
            failedToLoadPrimary = true;
            log.Error("Unable To Load Default Data, How Could This Be Missing?");
            // Throwing ends this coroutine, so ready stays false and no download check starts.
            // failedToLoadPrimary is set first so PrimaryManifestError reports the failure.
            throw new FileNotFoundException("Unable To Load Default Data, How Could This Be Missing?");
        }

        bool loadUpdatedManifest = false;

        // Only the existence probe is guarded. Any exception leaves loadUpdatedManifest false, so
        // start continues as if no updated manifest existed, and DoPrimaryToUpdatedCopy then
        // rebuilds it.
        try
        {
            string pathToUpdatedManifest = Utilities.CombineAsPath(ContentManager.UpdatedDataDirectory, ContentManager.UPDATED_MANIFEST_NAME);
            if (File.Exists(pathToUpdatedManifest))
            {
                loadUpdatedManifest = true;
            }
        }
        catch (Exception e)
        {
            log.Warn("Unable To Determine If Updated Manifest Exists\n" + e.ToString());
        }

        if (loadUpdatedManifest)
        {
            yield return LazySingletonBehavior<ContentManager>.Instance.StartCoroutine(Manifest.LoadManifest(ContentManager.UpdatedDataDirectory, ContentManager.UPDATED_MANIFEST_NAME, (manifest) => { updatedManifest = manifest; }));
        }

        // Runs after both loads so it can compare their versions. Afterwards updatedManifest is
        // non-null unless the updated directory could not be prepared.
        DoPrimaryToUpdatedCopy();

        currentMessage = Localize.Strings.T("COMPARING LOCAL CONTENT TO SERVER CONTENT");

        // Started without yielding, so the check runs in the background and ready becomes true
        // before it finishes; content is served from the existing manifests meanwhile.
        LazySingletonBehavior<ContentManager>.Instance.StartCoroutine(StartDownloadedDataRoutine(false, false));

        log.Debug("RuntimeManifest GameStartRoutine Complete. Content Ready");
        ready = true;
    }

    /// <summary>
    /// Rebuilds the updated directory from the shipped manifest when no updated manifest exists, or
    /// when the shipped one has a higher version number or the error marker. Versions are parsed as
    /// integers, and TryParse leaves 0 on failure. So primary "12" over updated "10" copies, equal
    /// versions keep the updated data, and an unparsable updated version counts as 0 and loses to
    /// any positive primary version.
    /// </summary>
    private void DoPrimaryToUpdatedCopy()
    {
        bool needToCopy = false;
        if (!UpdatedManifestAvailable)
        {
            log.Debug("Updated Manifest Doesn't Exist, Copying");
            needToCopy = true;
        }
        else
        {
            int primaryVersionNumber = 0;
            int updatedVersionNumber = 0;
            if (!Int32.TryParse(primaryManifest.Version, out primaryVersionNumber))
                log.Warn( "failed to parse primary version number on launch" );
            if ( !Int32.TryParse(updatedManifest.Version, out updatedVersionNumber) )
                log.Warn( "failed to parse updated version number on launch" );

            if (primaryVersionNumber > updatedVersionNumber || primaryManifest.Version == "MANIFEST_ERROR")
            {
                if (primaryManifest.Version == "MANIFEST_ERROR")
                {
                    log.Error("PRIMARY MANIFEST WITH VERSION: " + primaryManifest.Version);
                }

                log.Debug("Default Manifest is Newer Than Updated, stomping!");
                needToCopy = true;
            }
        }

        if (needToCopy)
        {
            // Preparing deletes and recreates the whole updated directory, discarding downloaded
            // files in it. The new manifest copies primaryManifest's contents but is located in
            // the updated directory and written there, so a later launch finds it.
            if (PrepareUpdatedDataDirectory())
            {
                log.Debug("Copying Primary Manifest To Updated Data Directory");
                updatedManifest = new Manifest(ContentManager.UpdatedDataDirectory, ContentManager.UPDATED_MANIFEST_NAME, primaryManifest);
                updatedManifest.WriteManifest();
            }
            else
            {
                // updatedManifest keeps its previous value, possibly null, in which case
                // ActiveManifest falls back to the primary manifest.
                log.Error("Unable To Prepare Updated Data Directory");
            }
        }
    }


    // public interface
    public void DoContentUpdate(bool grabEvenIfSame, bool grabNoMatterWhat)
    {
        // A new check starts when nothing is pending or when either force flag is set. With
        // content already staged and no flags, the call does nothing, so staged files are not
        // thrown away. Concurrent checks are refused inside StartDownloadedDataRoutine itself.
        if (!DownloadedContentReady || grabEvenIfSame || grabNoMatterWhat)
        {
            log.Debug("Starting StartDownloadedDataRoutine");
            LazySingletonBehavior<ContentManager>.Instance.StartCoroutine(StartDownloadedDataRoutine(grabEvenIfSame, grabNoMatterWhat));
        }
        else
        {
            log.Debug("DoContentUpdate: There's already content ready for stomping!");
        }
    }

    public void IgnoreNewAssets()
    {
        // Dropping both references makes DownloadedContentReady false and makes both copy paths
        // return early. Staged files stay on disk until the next check recreates the downloading
        // directory.
        filesReadyForCopy = null;
        downloadedManifest = null;
    }

    public IEnumerator ContentStompRoutine()
    {
        // Both are required because the copy needs the file list, and success needs the merged
        // manifest that describes those files.
        if (this.filesReadyForCopy == null || this.downloadedManifest == null)
        {
            log.Warn("Not Content Stomping, files ready for copy or downloaded manifest were invalidated");
            yield break;
        }

        // Takes local copies and clears the fields before the first yield. A second call,
        // OnQuitContentCopy or IgnoreNewAssets during the copy then finds nothing pending, so the
        // same set cannot be copied twice. From here on the locals shadow the fields.
        List<FileEntry> filesReadyForCopy = this.filesReadyForCopy;
        Manifest downloadedManifest = this.downloadedManifest;
        this.filesReadyForCopy = null;
        this.downloadedManifest = null;

        // Kept false while files are overwritten, so callers polling Ready do not load a
        // half-copied set.
        ready = false;
        int filesCopied = 0;

        log.Debug("Copying " + filesReadyForCopy.Count + " file(s) from downlaoded data to updated data!");

        currentMessage = Localize.Strings.T("VALIDATING {0} FILE(S)", new object[] { filesReadyForCopy.Count });

        // Copies one file per pass and stops at the first failure to read, to stay inside the
        // updated directory, or to write. filesCopied counts only written files and decides
        // success after the loop.
        foreach (FileEntry fileEntryToCopy in filesReadyForCopy)
        {
            currentMessage = Localize.Strings.T("VALIDATION PROGRESS {0} of {1}", new object[] { filesCopied + 1, filesReadyForCopy.Count });
            string fileToOpen = Utilities.CombineAsPath(ContentManager.DownloadingDataDirectory, fileEntryToCopy.LocalFileName);
            byte[] contents = null;
            try
            {
                contents = File.ReadAllBytes(fileToOpen);
            }
            catch ( Exception e )
            {
                log.Error("Failed To Open Downloaded File: " + fileEntryToCopy.LocalFileName + "\n" + e.ToString());
                break;
            }

            // Yields between read and write, and again after each write, so a large set is spread
            // over many frames.
            yield return null;

            string fileToWrite = Utilities.CombineAsPath(ContentManager.UpdatedDataDirectory, fileEntryToCopy.LocalFileName);
            // The joined path is resolved and checked, so a local name such as ../x.txt that lands
            // outside the updated directory ends the copy instead of writing there.
            if (!IsPathInsideDirectory(fileToWrite, ContentManager.UpdatedDataDirectory))
            {
                log.Error("Downloaded File Lies Outside The Updated Data Directory: " + fileEntryToCopy.LocalFileName);
                break;
            }
            string fileToWritePath = Path.GetDirectoryName(fileToWrite);

            try
            {
                if (!Directory.Exists(fileToWritePath))
                    Directory.CreateDirectory(fileToWritePath);

                File.WriteAllBytes(fileToWrite, contents);
                filesCopied++;
            }
            catch ( Exception e )
            {
                log.Error("Failed To Copy Downloaded File: " + fileEntryToCopy.LocalFileName + "\n" + e.ToString());
                break;
            }

            yield return null;
        }


        // Partial copy example: with 3 files pending and 2 written, the directory mixes old and
        // new files. updatedManifest is therefore dropped and DoPrimaryToUpdatedCopy rebuilds the
        // directory from shipped data. With 0 written, the old files are untouched and kept.
        if (filesCopied != filesReadyForCopy.Count)
        {
            log.Error("File Copy Incomplete!");

            if (filesCopied > 0)
            {
                log.Error("Reverting To Default Data Due To Incomplete Data");
                updatedManifest = null;
                DoPrimaryToUpdatedCopy();
            }

            currentMessage = Localize.Strings.T("VALIDATING DATA FAILED. KEEPING OLD FILES");
        }
        else
        {
            log.Debug("Saving Manifest");
            // The merged manifest carries the updated manifest's base location and file name, so
            // writing it replaces the updated manifest on disk.
            downloadedManifest.WriteManifest();

            currentMessage = Localize.Strings.T("DATA VALIDATION COMPLETE");
        }

        try
        {
            // Staging is removed whether or not the copy succeeded, so a later check downloads
            // again from scratch.
            Directory.Delete(ContentManager.DownloadingDataDirectory, true);
        }
        catch ( Exception e )
        {
            log.Warn("Failed To Clean Up Downloading Data Directory!\n" + e.ToString());
        }

        log.Debug("Downloaded Data To Updated Data Stomp Complete!");
        // The in-memory switch happens only on full success. The two assignments after it clear
        // the locals, since the fields were already cleared before copying.
        if (filesCopied == filesReadyForCopy.Count)
        {
            updatedManifest = downloadedManifest;
        }
        filesReadyForCopy = null;
        downloadedManifest = null;
        ready = true;
    }

    // this is called if you are killing the game while the files are trying to download.
    public void OnQuitContentCopy()
    {
        // Same steps and failure handling as ContentStompRoutine but with no yields, so the whole
        // copy finishes inside one call while the application shuts down. If ContentStompRoutine
        // already took the set, the fields are null here and the method returns at once.
        if (this.filesReadyForCopy == null || this.downloadedManifest == null)
        {
            log.Debug("Not Content Stomping, files ready for copy or downloaded manifest were invalidated");
            return;
        }

        // Fields are cleared before copying so a stomp coroutine started afterwards finds nothing
        // to copy.
        List<FileEntry> filesReadyForCopy = this.filesReadyForCopy;
        Manifest downloadedManifest = this.downloadedManifest;
        this.filesReadyForCopy = null;
        this.downloadedManifest = null;

        ready = false;
        int filesCopied = 0;

        log.Debug("Copying " + filesReadyForCopy.Count + " file(s) from downlaoded data to updated data!");

        currentMessage = Localize.Strings.T("VALIDATING {0} FILE(S)", new object[] { filesReadyForCopy.Count });

        foreach (FileEntry fileEntryToCopy in filesReadyForCopy)
        {
            currentMessage = Localize.Strings.T("VALIDATION PROGRESS {0} of {1}", new object[] { filesCopied + 1, filesReadyForCopy.Count });
            string fileToOpen = Utilities.CombineAsPath(ContentManager.DownloadingDataDirectory, fileEntryToCopy.LocalFileName);
            byte[] contents = null;
            try
            {
                contents = File.ReadAllBytes(fileToOpen);
            }
            catch ( Exception e )
            {
                log.Error("Failed To Open Downloaded File: " + fileEntryToCopy.LocalFileName + "\n" + e.ToString());
                break;
            }

            string fileToWrite = Utilities.CombineAsPath(ContentManager.UpdatedDataDirectory, fileEntryToCopy.LocalFileName);
            if (!IsPathInsideDirectory(fileToWrite, ContentManager.UpdatedDataDirectory))
            {
                log.Error("Downloaded File Lies Outside The Updated Data Directory: " + fileEntryToCopy.LocalFileName);
                break;
            }
            string fileToWritePath = Path.GetDirectoryName(fileToWrite);

            try
            {
                if (!Directory.Exists(fileToWritePath))
                    Directory.CreateDirectory(fileToWritePath);

                File.WriteAllBytes(fileToWrite, contents);
                filesCopied++;
            }
            catch ( Exception e )
            {
                log.Error("Failed To Copy Downloaded File: " + fileEntryToCopy.LocalFileName + "\n" + e.ToString());
                break;
            }
        }


        // Same rule as the coroutine: partial writes fall back to shipped data, and zero writes
        // keep the old files.
        if (filesCopied != filesReadyForCopy.Count)
        {
            log.Error("File Copy Incomplete!");

            if (filesCopied > 0)
            {
                log.Error("Reverting To Default Data Due To Incomplete Data");
                updatedManifest = null;
                DoPrimaryToUpdatedCopy();
            }

            currentMessage = Localize.Strings.T("VALIDATING DATA FAILED. KEEPING OLD FILES");
        }
        else
        {
            log.Debug("Saving Manifest");
            downloadedManifest.WriteManifest();

            currentMessage = Localize.Strings.T("DATA VALIDATION COMPLETE");
        }

        try
        {
            Directory.Delete(ContentManager.DownloadingDataDirectory, true);
        }
        catch ( Exception e )
        {
            log.Warn("Failed To Clean Up Downloading Data Directory!\n" + e.ToString());
        }

        log.Debug("Downloaded Data To Updated Data Stomp Complete!");
        if (filesCopied == filesReadyForCopy.Count)
        {
            updatedManifest = downloadedManifest;
        }
        filesReadyForCopy = null;
        downloadedManifest = null;
        ready = true;
    }

    // reading manifest data
    public string GetFileLocation(string file, bool logError = true)
    {
        // Manifest keys are file names without folder or extension, so "Textures/hero.png" looks
        // up "hero". The entry then picks the variant matching
        // DebugModule.activeDevelopmentStates. The result is that variant's base location joined
        // with its local name, turned into a URL by ContentManager.FileURLTo. An unknown name or
        // missing variant gives an empty string, logged unless logError is false.
        string key = System.IO.Path.GetFileNameWithoutExtension(file);
        ManifestEntry manifestEntry = ActiveManifest.GetManifestEntry(key);
        if (manifestEntry != null)
        {
            FileEntry fileEntry = manifestEntry.GetFileWithDevState((DevelopmentState)DebugModule.activeDevelopmentStates);
            if (fileEntry != null)
            {
                string filename = Path.Combine(fileEntry.BaseLocation, fileEntry.LocalFileName);
                return ContentManager.FileURLTo(filename);
            }
        }

        if (logError)
        {
            log.Error("FILE NOT FOUND IN MANFIEST: " + file);
        }
        return string.Empty;
    }

    public bool HasFileLocation(string file)
    {
        // Same lookup as GetFileLocation but only reports whether a variant for the active
        // development states exists; a miss is logged as a warning.
        string key = Path.GetFileNameWithoutExtension(file);
        ManifestEntry manifestEntry = ActiveManifest.GetManifestEntry(key);

        if (manifestEntry != null)
        {
            FileEntry fileEntry = manifestEntry.GetFileWithDevState((DevelopmentState)DebugModule.activeDevelopmentStates);
            if (fileEntry != null)
            {
                log.Debug("FOUND FILE: " + file);
                return (true);
            }
        }

        log.Warn("FILE DOES NOT EXIST: " + file);
        return (false);
    }

    public string GetVersionNumberForFile(string file)
    {
        // Returns the chosen variant's version string, or an empty string when the name or variant
        // is unknown.
        string key = Path.GetFileNameWithoutExtension(file);
        ManifestEntry manifestEntry = ActiveManifest.GetManifestEntry(key);
        if (manifestEntry != null)
        {
            FileEntry fileEntry = manifestEntry.GetFileWithDevState((DevelopmentState)DebugModule.activeDevelopmentStates);
            if (fileEntry != null)
            {
                return fileEntry.Version;
            }
        }

        log.Warn("FILE NOT FOUND IN MANFIEST: " + file);
        return string.Empty;
    }

    public string GetHashForFile(string file)
    {
        // Returns the hash stored for the chosen variant; DownloadFiles checks downloads against
        // this same field as an MD5 string.
        string key = Path.GetFileNameWithoutExtension(file);
        ManifestEntry manifestEntry = ActiveManifest.GetManifestEntry(key);
        if (manifestEntry != null)
        {
            FileEntry fileEntry = manifestEntry.GetFileWithDevState((DevelopmentState)DebugModule.activeDevelopmentStates);
            if ( fileEntry != null )
            {
                return fileEntry.Hash;
            }
        }

        log.Warn("FILE NOT FOUND IN MANFIEST: " + file);
        return string.Empty;
    }

    public List<string> GetFilesByTagAndSuffix(string tag, string suffix)
    {
        // Both filters are substring tests: the tag must occur in the folder part of the chosen
        // variant's local name, and the suffix anywhere in the full local name. An empty filter
        // matches all. With tag "Audio" and suffix ".ogg", "Audio/Music/theme.ogg" matches because
        // its folder "Audio/Music" contains the tag. Entries with no variant for the active states
        // are skipped, and order follows the manifest dictionary's enumeration.
        List<string> results = new List<string>();

        foreach (KeyValuePair<string, ManifestEntry> run in ActiveManifest.entries)
        {
            FileEntry fileEntry = run.Value.GetFileWithDevState((DevelopmentState)DebugModule.activeDevelopmentStates);
            if ( fileEntry == null )
            {
                continue;
            }

            string localFile = fileEntry.LocalFileName;
            if (string.IsNullOrEmpty(tag) || System.IO.Path.GetDirectoryName(localFile).Contains(tag))
            {
                if (string.IsNullOrEmpty(suffix) || localFile.Contains(suffix))
                {
                    string file = System.IO.Path.Combine(fileEntry.BaseLocation, localFile);
                    file = ContentManager.FileURLTo(file);

                    results.Add(file);
                }
            }
        }

        if (results.Count == 0)
        {
            // An empty result for the Advertisements tag is logged at debug level only; any other
            // empty result is logged as an error.
            if (tag == "Advertisements")
            {
                log.Debug("NO RESULTS FOUND FOR " + tag + "/" + suffix);
            }
            else
            {
                log.Error("NO RESULTS FOUND " + tag + "/" + suffix);
            }
        }

        return results;
    }

    public FileEntry GetFileEntry(string url)
    {
        // Returns the FileEntry object held by the active manifest itself, so changes to it affect
        // later lookups. Returns null when the name or variant is missing.
        string key = System.IO.Path.GetFileNameWithoutExtension(url);
        ManifestEntry manifestEntry = ActiveManifest.GetManifestEntry(key);
        if (manifestEntry != null)
        {
            FileEntry fileEntry = manifestEntry.GetFileWithDevState((DevelopmentState)DebugModule.activeDevelopmentStates);
            if (fileEntry != null)
            {
                return fileEntry;
            }
        }

        log.Error("FILE ENTRY DOES NOT EXIST!");
        return null;
    }


    // Content Update Routine
    bool UpdatedManifestExists()
    {
        // Probes a path built from the relative folder name "UpdatedData" rather than
        // ContentManager.UpdatedDataDirectory, so File.Exists resolves it against the process
        // working directory. Exceptions are logged and reported as false.
        try
        {
            string updatedManifestPath = Utilities.CombineAsPath("UpdatedData", ContentManager.UPDATED_MANIFEST_NAME);
            if (File.Exists(updatedManifestPath))
            {
                return (true);
            }
        }
        catch (Exception e)
        {
            log.Error("Unable To Determine If UpdatedManifest Exists!\n" + e.ToString());
        }

        return (false);
    }

    public bool CanClearCachedData()
    {
        // Clearing is allowed only when start or a copy is not in progress and no download check
        // is running, since those read and replace the updated manifest.
        return Ready
            && !DataDownloadRoutineRunning;
    }

    public void ClearCachedData()
    {
        // Drops any pending download and the updated manifest. With updatedManifest null,
        // DoPrimaryToUpdatedCopy takes the copy path, wiping the updated directory and rewriting
        // it from the shipped manifest.
        if (CanClearCachedData())
        {
            downloadedManifest = null;
            updatedManifest = null;
            filesReadyForCopy = null;
            DoPrimaryToUpdatedCopy();
        }
    }

    public bool CanStartDownloadedDataRoutine
    {
        get
        {
            // Inverse of DataDownloadRoutineRunning; both read the same flag.
            return !downloadRoutineRunning;
        }
    }

    public bool DataDownloadRoutineRunning
    {
        get
        {
            return (downloadRoutineRunning);
        }
    }

    /// <summary>
    /// Checks the server for a new manifest and stages any changed files, leaving the results in
    /// filesReadyForCopy and downloadedManifest for a later stomp. Each exit path resets
    /// downloadRoutineRunning, the flag that keeps two checks from running at once.
    /// </summary>
    IEnumerator StartDownloadedDataRoutine(bool grabEvenIfSame, bool grabNoMatterWhat)
    {
        if (downloadRoutineRunning == true)
        {
            log.Warn("Download Routine Already Running. STOPPING!");
            yield break;
        }
        downloadRoutineRunning = true;

        log.Debug("Starting StartDownloadedDataRoutine");
       
       string headerEtag = string.Empty;
        // In a normal check the stored ETag is sent as If-None-Match, so an unchanged server can
        // answer 304 without a body. A forced check sends an empty value so a full manifest comes
        // back.
        if (!grabEvenIfSame && !grabNoMatterWhat )
        {
            headerEtag = updatedManifest.Etag;
        }

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("If-None-Match", headerEtag);

        // The server manifest comes from a fixed subfolder under ContentManager.ContentServerURL;
        // only the manifest file name is taken from ContentManager.
        WWW grabServerManifest = new WWW(ContentManager.ContentServerURL + "1.2.4/" + ContentManager.SERVER_MANIFEST_NAME, null, headers);

        yield return grabServerManifest;

        if (!string.IsNullOrEmpty(grabServerManifest.error))
        {
            // WWW reports the 304 status through its error string, so a not-modified answer is
            // recognised by text and ends the check as a normal outcome rather than a failure.
            if (grabServerManifest.error.Contains("304: not modified"))
            {
                currentMessage = Localize.Strings.T("SERVER HASN'T CHANGED SINCE LAST CHECK");
                log.Debug(grabServerManifest.error);
            }
            else
            {
                currentMessage = Localize.Strings.T("SERVER CONTENT UNAVAILABLE");
                log.Warn("Error fetching desired manifest! " + grabServerManifest.error);
            }
            
            downloadRoutineRunning = false;
            yield break;
        }

        // Even without a 304, matching ETags mean the manifest is unchanged; only grabEvenIfSame
        // or grabNoMatterWhat continue past this point.
        if (updatedManifest.Etag == grabServerManifest.responseHeaders["ETAG"])
        {
            log.Debug("Manifest Up To Date");
			if(!grabEvenIfSame && !grabNoMatterWhat)
			{
				currentMessage = Localize.Strings.T("SERVER HASN'T CHANGED SINCE LAST CHECK");
				log.Debug("Content Check Success");
				downloadRoutineRunning = false;
				yield break;
			}
			
			log.Debug("Asked to grab identical manifest, continuing.");
        }
        else
        {
            log.Debug("The etag we provided didn't match! (ours: " + (string.IsNullOrEmpty(updatedManifest.Etag) ? "NONE" : updatedManifest.Etag) + "    theirs: " + grabServerManifest.responseHeaders["ETAG"]+")");
		}

        // The working manifest is parsed from the UTF-8 body and located in the downloading
        // directory, and its ETag is taken from the response header.
        Manifest workingDownloadedManifest = new Manifest(ContentManager.DownloadingDataDirectory, "Manifest.txt", System.Text.Encoding.UTF8.GetString(grabServerManifest.bytes));
        workingDownloadedManifest.Etag = grabServerManifest.responseHeaders["ETAG"];

        log.Debug("Comparing Version Number Of Manifests (ours: " + updatedManifest.Version + "    theirs: " + workingDownloadedManifest.Version + ")");
        int activeVersionNumber = 0;
        int downloadedVersionNumber = 0;
        // Versions are compared as integers taken from ActiveManifest, with unparsable values
        // counting as 0; CompareTo is positive when the local version is higher. Local "9" against
        // server "7" gives 1, and the check ends unless grabNoMatterWhat is set. Local "7" against
        // server "9" gives -1 and downloading continues. Equal versions also continue, with or
        // without grabEvenIfSame.
        if (!Int32.TryParse(ActiveManifest.Version, out activeVersionNumber))
            log.Warn( "failed to parse active manifest version number" );
        if ( !Int32.TryParse(workingDownloadedManifest.Version, out downloadedVersionNumber) )
            log.Warn( "failed to parse downloaded manifest verison number" );
        int versionCompareResult = activeVersionNumber.CompareTo(downloadedVersionNumber);
        if ( grabNoMatterWhat )
        {
			if(versionCompareResult == 0)
				log.Debug("Our manifest is the same");
			else if (versionCompareResult > 0)
				log.Debug("Our manifest is newer");
			else
				log.Debug("Our manifest is older");
            log.Debug( "Grabbing no matter what conditional set, ignoring version number" );
        }
        else if ( versionCompareResult > 0 || (versionCompareResult == 0 && grabEvenIfSame) )
        {
	        if(versionCompareResult == 0)
				log.Debug("Manifest versions match and was asked to grab identical manifest, continuing.");
			else
			{
				currentMessage = Localize.Strings.T("LOCAL CONTENT IS NEWER");
				log.Debug("Our Manifest Is Newer, Bailing out!");
				downloadRoutineRunning = false;
				yield break;
			}
        }

        // The downloading directory is deleted and recreated, so anything staged by an earlier
        // check is discarded before new files arrive.
        if (!PrepareDownloadDataDirectory())
        {
            currentMessage = Localize.Strings.T("FAILED TO PREPARE DOWNLOAD DIRECTORY");
            downloadRoutineRunning = false;
            yield break;
        }

        currentMessage = Localize.Strings.T("COMPARING DATA");

        // Diffs are taken against updatedManifest. filesToBeCopied keeps the full download list,
        // because filesForDownload is later reassigned to only the failures during retries.
        List<FileEntry> filesForDownload = GetFilesNeededForDownloaded(updatedManifest, workingDownloadedManifest);
        List<FileEntry> filesToBeDeleted = GetFileEntriesToDelete(updatedManifest, workingDownloadedManifest);
        List<FileEntry> filesToBeCopied = filesForDownload;

        // Stays true only when nothing needs downloading and nothing needs removing; then only the
        // manifest's base data changes and no stomp is needed.
        bool justCopyCoreManifestData = true;

        if (filesForDownload.Count > 0)
        {
            log.Debug("Downloading " + filesForDownload.Count + " file(s)");
            currentMessage = Localize.Strings.T("NEED TO DOWNLOAD {0} FILES(S)", new object[] { filesForDownload.Count.ToString() });
            justCopyCoreManifestData = false;

            List<FileEntry> failedDownloads = new List<FileEntry>();
            yield return LazySingletonBehavior<ContentManager>.Instance.StartCoroutine(DownloadFiles(filesForDownload, failedDownloads ) );
            if ( failedDownloads.Count > 0 )
            {
                // Each retry downloads only the files that failed in the previous pass, for up to
                // three more passes. Any file still failing after the last pass ends the check
                // without setting pending content.
                int additionalTrys = 3;
                while ( failedDownloads.Count > 0 && additionalTrys > 0 )
                {
                    // wait 3 seconds, then 6, then 9
                    yield return new WaitForSeconds(3.0f*((3-additionalTrys)+1));
                    log.Warn( failedDownloads.Count + " file(s) failed to download. " + additionalTrys + " attempt(s) left" );
                    currentMessage = Localize.Strings.T("TRYING TO DOWNLOAD FAILD FILES {0} ATTEMPT(S) LEFT", new object[] { additionalTrys.ToString() });
                    --additionalTrys;
                    filesForDownload = failedDownloads;
                    failedDownloads = new List<FileEntry>();
                    yield return LazySingletonBehavior<ContentManager>.Instance.StartCoroutine( DownloadFiles(filesForDownload, failedDownloads) );
                }
            }
            else
            {
                log.Debug( "All Files Downloaded Successfully!" );
                currentMessage = Localize.Strings.T("ALL FILES DOWNLOADED SUCCESSFULL");
            }

            if ( failedDownloads.Count > 0 )
            {
                currentMessage = Localize.Strings.T("UNABLE TO DOWNLOAD ALL FILES NEEDED");
                log.Warn( "Downloading Files Failed" );
                downloadRoutineRunning = false;
                yield break;
            }
        }
        else
        {
            log.Debug("No Files To Be Downloaded");
        }

        if (filesToBeDeleted.Count > 0)
        {
            log.Debug("Removing " + filesToBeDeleted.Count + " file(s)");
            currentMessage = Localize.Strings.T("NEED TO REMOVE {0} OLD FILES(S)", new object[] { filesToBeDeleted.Count.ToString() });
            justCopyCoreManifestData = false;

            // Listed files are deleted from disk now, before any stomp, while the manifest in use
            // still lists them until the merged manifest replaces it. Entries with a DefaultData
            // base location are only dropped from the merged manifest. Each path must lie inside
            // its own base location before deletion, and a failed delete is logged and skipped.
            foreach (FileEntry fileEntry in filesToBeDeleted)
            {
                if (fileEntry.BaseLocation.Contains("DefaultData"))
                {
                    log.Debug("Can't Actually Delete " + fileEntry.LocalFileName + " because it's in the Default Data Folder. It will be removed formt he manifest later.");
                    continue;
                }

                try
                {
                    currentMessage = Localize.Strings.T("REMOVING OLD FILE: {0}", new object[] { Path.GetFileNameWithoutExtension(fileEntry.LocalFileName) });
                    string fileToDelete = Utilities.CombineAsPath(fileEntry.BaseLocation, fileEntry.LocalFileName);
                    if (!IsPathInsideDirectory(fileToDelete, fileEntry.BaseLocation))
                    {
                        log.Warn("Not Removing File Outside Its Data Directory: " + fileEntry.LocalFileName);
                        continue;
                    }
                    File.Delete(fileToDelete);
                }
                catch ( Exception e )
                {
                    log.Warn("Failed To Clean Up File That Is No Longer Needed!\n" + e.ToString());
                }
            }
        }
        else
        {
            log.Debug("No Files To Be Removed");
        }

        if (justCopyCoreManifestData)
        {
            log.Debug("Copying Base Data From Server Manifest");
            try
            {
                // If copying base data fails, updatedManifest becomes null, so ActiveManifest
                // falls back to the primary manifest until the updated one is rebuilt.
                updatedManifest.CopyBaseData(workingDownloadedManifest);
                updatedManifest.WriteManifest();
            }
            catch ( Exception e )
            {
                log.Error("Failed To Update Core Data For Updated Manifest!\n" + e.ToString());
                updatedManifest = null;
            }

            log.Debug("Removing DownloadedDataDirectory");
            try
            {
                Directory.Delete(ContentManager.DownloadingDataDirectory, true);
            }
            catch ( Exception e )
            {
                log.Warn("Failed To Clean Up Downloading Data Directory!\n" + e.ToString());
            }

            currentMessage = Localize.Strings.T("NO CONTENT CHANGES DETECTED");
        }
        else
        {
            log.Debug("Merging Current Updated Manifest and Downloaded Manifest");
            // The merged manifest is only held in memory here; nothing in the updated directory
            // changes until ContentStompRoutine or OnQuitContentCopy runs.
            filesReadyForCopy = filesToBeCopied;
            downloadedManifest = MergeManifests(updatedManifest, workingDownloadedManifest, filesToBeCopied, filesToBeDeleted);
            log.Debug("Content Ready For Stomp");
            currentMessage = Localize.Strings.T("READY TO VALIDATE DATA");
        }

        downloadRoutineRunning = false;      
    }

    /// <summary>
    /// Starts from a copy of the current manifest with the same base location and file name, then
    /// takes the server manifest's base data. It then removes every entry in filesToBeRemoved and
    /// inserts or overwrites each downloaded entry. Each FileEntry in filesToBeCopied has its
    /// BaseLocation rewritten to the merged manifest's location; these are the same objects stored
    /// in filesReadyForCopy, so the rewrite is visible there too.
    /// </summary>
    Manifest MergeManifests(Manifest currentManifest, Manifest workingDownloadedManifest, List<FileEntry> filesToBeCopied, List<FileEntry> filesToBeRemoved)
    {
        Manifest mergedManifest = new Manifest(currentManifest.BaseLocation, currentManifest.FileName, currentManifest);

        mergedManifest.CopyBaseData(workingDownloadedManifest);

        foreach (FileEntry fileEntry in filesToBeRemoved)
        {
            if (fileEntry.BaseLocation.Contains("DefaultData"))
            {
                log.Warn("Removing Default Data item "+fileEntry.LocalFileName+" from Default Manifest....");
            }
            mergedManifest.RemoveFileEntry(fileEntry);
        }

        foreach (FileEntry fileEntry in filesToBeCopied)
        {
            fileEntry.BaseLocation = mergedManifest.BaseLocation;
            string key = System.IO.Path.GetFileNameWithoutExtension(fileEntry.LocalFileName);

            // update any existing entry that matches this sub entry
            FileEntry matchingFileEntry = mergedManifest.GetMatchingFileEntry(fileEntry);
            if (matchingFileEntry == null)
            {
                // With no matching variant, the file is added as a new variant. If the named entry
                // itself is missing, one is created from the name, tag and suffix of the server
                // manifest's entry for the same key.
                ManifestEntry manifestEntry = mergedManifest.GetManifestEntry(key);
                if (manifestEntry == null)
                {
                    // create a new entry, because we don't have one in our manifest to copy from
                    ManifestEntry newEntryFromWorkingDownloadedManifest = workingDownloadedManifest.GetManifestEntry(key);
                    manifestEntry = new ManifestEntry(newEntryFromWorkingDownloadedManifest.FileName, newEntryFromWorkingDownloadedManifest.FileTag, newEntryFromWorkingDownloadedManifest.FileSuffix);
                    mergedManifest.AddManifestEntry(manifestEntry);
                }

                manifestEntry.AddNewSubEntry(fileEntry);
            }
            else
            {
                // An existing matching variant is overwritten in place through Copy rather than
                // replaced.
                matchingFileEntry.Copy(fileEntry);
            }
        }

        return (mergedManifest);
    }

    /// <summary>
    /// Downloads each entry in turn from ContentManager.ContentServerURL plus the escaped server
    /// file name, updating currentMessage every frame until the request is done. A body is kept
    /// only if its MD5 matches the manifest hash ignoring case and its save path stays inside the
    /// downloading directory. Any failure adds the entry to failedDownloads, a list the caller owns
    /// and uses for retries.
    /// </summary>
    IEnumerator DownloadFiles(List<FileEntry> filesToDownload, List<FileEntry> failedDownloads )
    {
        foreach (FileEntry fileEntry in filesToDownload)
        {
            log.Debug("Starting " + fileEntry.ServerFileName + " (" + fileEntry.FileSize + " bytes)");
            WWW fileDownload = new WWW(ContentManager.ContentServerURL + WWW.EscapeURL(fileEntry.ServerFileName));

            int fileSize = 1;
            // TryParse writes 0 on failure, replacing the initial 1, so an unparsable size shows 0
            // bytes. With size 2000 and progress 0.25 the message reads 500/2000 (25%).
            Int32.TryParse(fileEntry.FileSize, out fileSize);
            while (!fileDownload.isDone)
            {
                // using messages instead of event creators to let UI threads pull data to act upon, this allows for easy monitoring of any thread in the UI.

                int bytesDownloaded = (int)(fileDownload.progress * fileSize);
                float percent = (fileDownload.progress * 100.0f);
                currentMessage = Localize.Strings.T("DOWNLOADING [ bytes {0}/{1} ({2}%) ]\n{3}", new object[] { bytesDownloaded, fileSize, percent, Path.GetFileNameWithoutExtension(fileEntry.LocalFileName) });
                yield return null;
            }

            bool error = false;

            if (string.IsNullOrEmpty(fileDownload.error))
            {
                try
                {
                    log.Debug("Downloaded " + fileEntry.LocalFileName + " (" + fileDownload.bytesDownloaded + " bytes)");
                    // A hash mismatch is raised as an IOException so it takes the same catch path,
                    // and therefore the same retry, as a write failure.
                    if (!string.Equals(CryptoUtil.MD5HashData(fileDownload.bytes), fileEntry.Hash, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException("File does not match its hash in the manifest: " + fileEntry.LocalFileName);
                    }
                    string saveAs = Utilities.CombineAsPath(ContentManager.DownloadingDataDirectory, fileEntry.LocalFileName);
                    if (!IsPathInsideDirectory(saveAs, ContentManager.DownloadingDataDirectory))
                    {
                        throw new IOException("File lies outside the downloading data directory: " + fileEntry.LocalFileName);
                    }
                    string directory = Path.GetDirectoryName(saveAs);
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    File.WriteAllBytes(saveAs, fileDownload.bytes);
                }
                catch ( Exception e )
                {
                    log.Error("Failed To Download `" + fileEntry.LocalFileName + "` : " + e.ToString());
                    error = true;
                }
            }
            else
            {
                log.Warn("Failed To Download `" + fileEntry.LocalFileName + "` : " + fileDownload.error);
                error = true;
            }

            if ( error )
            {
                // push failed downloads to the list
                failedDownloads.Add( fileEntry );
                currentMessage = Localize.Strings.T("ERROR DOWNLOADING {0}", new object[] { Path.GetFileNameWithoutExtension(fileEntry.LocalFileName) });
            }
            else
            {
                currentMessage = Localize.Strings.T("DOWNLOADED {0}", new object[] { Path.GetFileNameWithoutExtension(fileEntry.LocalFileName) });
            }          
        }
    }

    /// <summary>
    /// Walks the server manifest. For a key present locally, a variant on both sides is fetched
    /// only if the local variant's development state is active and the hashes differ, while a
    /// variant missing locally is always fetched whatever its state. For a key absent locally, only
    /// variants with an active development state are fetched.
    /// </summary>
    List<FileEntry> GetFilesNeededForDownloaded(Manifest currentManifest, Manifest workingDownloadedManifest)
    {
        List<FileEntry> toDownload = new List<FileEntry>();

        foreach(KeyValuePair<string,ManifestEntry> item in workingDownloadedManifest.entries)
        {
            ManifestEntry downloadedEntry = item.Value;
            ManifestEntry currentManifestEntry = null;
            if (currentManifest.entries.TryGetValue(item.Key, out currentManifestEntry))
            {
                foreach (KeyValuePair<string, FileEntry> entry in downloadedEntry.SubEntries)
                {
                    FileEntry downloadedFileEntry = entry.Value;
                    FileEntry currentFileEntry = null;
                    if (currentManifestEntry.SubEntries.TryGetValue(entry.Key, out currentFileEntry))
                    {
                        bool wantContent = GolemUtils.DevelopmentStateStringValid(currentFileEntry.DevelopmentState, DebugModule.activeDevelopmentStates);

                        if (wantContent && currentFileEntry.Hash != downloadedFileEntry.Hash)
                        {
                            toDownload.Add(downloadedFileEntry);
                        }
                    }
                    else
                    {
                        toDownload.Add(downloadedFileEntry);
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<string, FileEntry> entry in downloadedEntry.SubEntries)
                {
                    FileEntry downloadedFileEntry = entry.Value;
                    bool wantContent = GolemUtils.DevelopmentStateStringValid(downloadedFileEntry.DevelopmentState, DebugModule.activeDevelopmentStates);
                    if (wantContent)
                    {
                        toDownload.Add(entry.Value);
                    }
                }
            }       
        }

        return (toDownload);
    }

    // any actual file entries that need to be removed
    List<FileEntry> GetFileEntriesToDelete(Manifest currentManifest, Manifest workingDownloadedManifest)
    {
        // Walks the local manifest and returns local FileEntry objects. These are every variant of
        // a key the server no longer lists, and every variant whose sub-entry key is missing from
        // the server's entry. Development state plays no part here.
        List<FileEntry> toRemove = new List<FileEntry>();

        foreach (KeyValuePair<string, ManifestEntry> item in currentManifest.entries)
        {
            ManifestEntry currentManifestEntry = item.Value;

            ManifestEntry downloadedEntry = null;
            if (workingDownloadedManifest.entries.TryGetValue(item.Key, out downloadedEntry))
            {
                foreach (KeyValuePair<string, FileEntry> entry in currentManifestEntry.SubEntries)
                {
                    if (!downloadedEntry.SubEntries.ContainsKey(entry.Key))
                    {
                        FileEntry fileEntry = entry.Value;
                        toRemove.Add(fileEntry);
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<string, FileEntry> entry in currentManifestEntry.SubEntries)
                {
                    FileEntry fileEntry = entry.Value;
                    toRemove.Add(fileEntry);
                }
            }
        }

        return (toRemove);
    }

    bool PrepareDownloadDataDirectory()
    {
        // Returns true only when the staging directory was emptied and recreated; any exception is
        // logged and turns into false, which ends the check.
        try
        {
            if (Directory.Exists(ContentManager.DownloadingDataDirectory))
            {
                Directory.Delete(ContentManager.DownloadingDataDirectory, true);
            }

            Directory.CreateDirectory(ContentManager.DownloadingDataDirectory);

            return (true);
        }
        catch (Exception e)
        {
            log.Error("Failed To Prepare Download Data Directory: " + e.ToString());
        }

        return (false);
    }

    bool PrepareUpdatedDataDirectory()
    {
        bool success = false;
        string path = ContentManager.UpdatedDataDirectory;

        // A failed delete is only logged, and creation is still attempted. Creating an existing
        // directory succeeds, so success can be true with old files still present.
        if (Directory.Exists(path))
        {
            try
            {
                Directory.Delete(path, true);
            }
            catch (Exception e)
            {
                log.Error("Failed To Clean Up UPDATED DATA FOLDER : " + e.ToString());
            }
        }

        try
        {
            Directory.CreateDirectory(path);
            success = true;
        }
        catch (Exception e)
        {
            log.Error("Failed To Create UPDATED DATA FOLDER : " + e.ToString());
        }

        return (success);
    }

    private static bool IsPathInsideDirectory(string path, string baseDirectory)
    {
        // Both paths are resolved to full paths, so .. segments collapse before comparing, and an
        // empty base means the current directory. The trailing separator keeps a sibling like
        // UpdatedDataOld from passing as inside UpdatedData. With base /game/UpdatedData,
        // /game/UpdatedData/a/b.txt is inside, while /game/UpdatedData/../x.txt resolves to
        // /game/x.txt and is outside. The prefix test is ordinal and case-sensitive, and any
        // exception counts as outside.
        try
        {
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                fullBase += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.Ordinal);
        }
        catch (Exception)
        {
            return (false);
        }
    }
}
