using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using ZENVORIA.Logging;
using GolemArcana;

/// <summary>
/// Finds, loads and caches the game's content. The shipped content lives in DefaultData under the
/// streaming assets with its Manifest.txt; content fetched from the content server is kept under
/// the persistent data path. Work that needs content is queued as buffered processes, run one at a
/// time once the manifest is ready: each process ends itself with FinishBufferedProcess.
/// </summary>
public class ContentManager : LazySingletonBehavior<ContentManager>
{
    public delegate void ContentLoaded(string url, byte[] bytes);
    public delegate void ContentLoadFailed(string url, string error);
    public delegate void BundleLoaded(string url, AssetBundle bundle);

    /// <summary>
    /// A queued piece of content work and the arguments it was queued with.
    /// </summary>
    public class BufferedProcess
    {
        public delegate void ProcessDelegate();

        public ProcessDelegate process;
        public object[] args;

        public BufferedProcess(ProcessDelegate process, object[] args)
        {
            this.process = process;
            this.args = args;
        }
    }

    private static ILog log = ZENVORIA.Logging.Logger.GetLogger("ContentManager");

    public const string UPDATED_MANIFEST_NAME = "UpdatedManifest.txt";
    /// <summary>
    /// The manifest asked of the content server; the debug menu switches it.
    /// </summary>
    public static string SERVER_MANIFEST_NAME = "Manifest.txt";

    /// <summary>
    /// The content server's address. It is a setting: GAME_CONTENT_SERVER names it, and without
    /// it this machine is asked.
    /// </summary>
    public static string ContentServerURL
    {
        get
        {
            string url = Environment.GetEnvironmentVariable("GAME_CONTENT_SERVER");
            if (string.IsNullOrEmpty(url))
            {
                url = "http://localhost:8080/";
            }
            return url.EndsWith("/") ? url : url + "/";
        }
    }

    public static string DefaultDataDirectory { get { return Path.Combine(Application.streamingAssetsPath, "DefaultData"); } }
    public static string UpdatedDataDirectory { get { return Path.Combine(Application.persistentDataPath, "UpdatedData"); } }
    public static string DownloadingDataDirectory { get { return Path.Combine(Application.persistentDataPath, "DownloadingData"); } }

    public event Action ContentRefreshed;

    private NewRuntimeManifest runtimeManifest = new NewRuntimeManifest();
    private Queue<BufferedProcess> bufferedProcesses = new Queue<BufferedProcess>();
    private BufferedProcess currentBufferedProcess;
    private Dictionary<string, byte[]> loadedContent = new Dictionary<string, byte[]>();
    private Dictionary<string, AssetBundle> loadedBundles = new Dictionary<string, AssetBundle>();

    private static GolemArcanaMetaData metaData;
    private static List<Action<GolemArcanaMetaData>> metaDataCallbacks = new List<Action<GolemArcanaMetaData>>();
    private static bool metaDataLoading;

    #region Life Cycle
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        StartCoroutine(runtimeManifest.OnContentManagerStart());
    }

    private void Update()
    {
        // A process that finishes at once lets the next one start in the same frame.
        while (Ready && currentBufferedProcess == null && bufferedProcesses.Count > 0)
        {
            currentBufferedProcess = bufferedProcesses.Dequeue();
            try
            {
                currentBufferedProcess.process();
            }
            catch (Exception e)
            {
                log.Error("Buffered process failed: " + e.ToString());
                FinishBufferedProcess();
            }
        }
    }

    private void OnApplicationQuit()
    {
        runtimeManifest.OnQuitContentCopy();
    }
    #endregion

    #region State
    public bool Ready { get { return runtimeManifest.Ready; } }
    public bool HasLoadedManifest { get { return runtimeManifest.HasActiveManifest; } }
    public bool DefaultDataInvalid { get { return runtimeManifest.PrimaryManifestError; } }
    public string ManagerStatus { get { return runtimeManifest.CurrentMessage; } }
    public string RuntimeManifestVersion { get { return runtimeManifest.ActiveVersion; } }

    public bool IsDownloadDataRoutineRunning()
    {
        return runtimeManifest.DataDownloadRoutineRunning;
    }

    /// <summary>
    /// True when no content work is under way, so content may change. With onlyWithNewContent it
    /// also needs downloaded content waiting to be put in place.
    /// </summary>
    public bool CanDoContentUpdate(bool onlyWithNewContent = false)
    {
        if (!Ready || runtimeManifest.DataDownloadRoutineRunning || currentBufferedProcess != null || bufferedProcesses.Count > 0)
        {
            return false;
        }
        return !onlyWithNewContent || runtimeManifest.DownloadedContentReady;
    }

    /// <summary>
    /// Puts downloaded content in place when some is waiting; otherwise asks the server for news.
    /// </summary>
    public void DoContentUpdate()
    {
        if (runtimeManifest.DownloadedContentReady)
        {
            StartCoroutine(ApplyDownloadedContent());
        }
        else
        {
            runtimeManifest.DoContentUpdate(false, false);
        }
    }

    private IEnumerator ApplyDownloadedContent()
    {
        yield return StartCoroutine(runtimeManifest.ContentStompRoutine());
        ForgetLoadedContent();
        if (ContentRefreshed != null)
        {
            ContentRefreshed();
        }
    }

    /// <summary>
    /// The server manifest to follow changed: fetch it whatever its version.
    /// </summary>
    public void OnManifestPointerChanged()
    {
        runtimeManifest.DoContentUpdate(false, true);
    }

    /// <summary>
    /// Other development states want other files: forget what was loaded and fetch what is missing.
    /// </summary>
    public void OnDevBitMaskChange()
    {
        ForgetLoadedContent();
        runtimeManifest.DoContentUpdate(true, false);
    }

    public bool CanClearCachedData()
    {
        return runtimeManifest.CanClearCachedData();
    }

    public void ClearCachedData()
    {
        runtimeManifest.ClearCachedData();
        ForgetLoadedContent();
    }

    public void LogStatus()
    {
        runtimeManifest.LogStatus();
        log.Warn("Buffered processes waiting = " + bufferedProcesses.Count + ", running = " + (currentBufferedProcess != null));
        log.Warn("Loaded content = " + loadedContent.Count + ", loaded bundles = " + loadedBundles.Count);
    }

    private void ForgetLoadedContent()
    {
        loadedContent.Clear();
        CleanLoadedBundles();
        metaData = null;
    }
    #endregion

    #region Buffered Processes
    public BufferedProcess CurrentBufferedProcess { get { return currentBufferedProcess; } }

    public BufferedProcess AddBufferedProcess(BufferedProcess.ProcessDelegate process, params object[] args)
    {
        BufferedProcess bufferedProcess = new BufferedProcess(process, args ?? new object[0]);
        bufferedProcesses.Enqueue(bufferedProcess);
        return bufferedProcess;
    }

    /// <summary>
    /// Ends the running process so the next one may start.
    /// </summary>
    public void FinishBufferedProcess()
    {
        currentBufferedProcess = null;
    }

    /// <summary>
    /// Takes a waiting process out of the queue; one already running ends itself.
    /// </summary>
    public void StopBufferedProccess(BufferedProcess process)
    {
        if (process == null || process == currentBufferedProcess)
        {
            return;
        }
        bufferedProcesses = new Queue<BufferedProcess>(new List<BufferedProcess>(bufferedProcesses).FindAll(p => p != process));
    }
    #endregion

    #region Locating Content
    public static string FileURLTo(string path)
    {
        return "file://" + path;
    }

    public string GetJSONDataFileByName(string name)
    {
        return FileLocation(name);
    }

    public string GetJSONDataHashByName(string name)
    {
        return HasLoadedManifest ? runtimeManifest.GetHashForFile(name) : string.Empty;
    }

    public string GetJSONDataVersionNumberByName(string name)
    {
        return HasLoadedManifest ? runtimeManifest.GetVersionNumberForFile(name) : string.Empty;
    }

    public List<string> GetAllJSONDataFilesWithTag(string tag)
    {
        return HasLoadedManifest ? runtimeManifest.GetFilesByTagAndSuffix(tag, ".json") : new List<string>();
    }

    public string GetAssetBundleByName(string name)
    {
        return FileLocation(name);
    }

    public string GetPortraitByName(string name) { return FileLocation(name); }
    public string GetSilhouetteByName(string name) { return FileLocation(name); }
    public string GetPopupImageByName(string name) { return FileLocation(name); }
    public string GetHelpSlideImageByName(string name) { return FileLocation(name); }
    public string GetBannerFrameByName(string name) { return FileLocation(name); }
    public string GetBannerMaskByName(string name) { return FileLocation(name); }
    public string GetBannerPatternByName(string name) { return FileLocation(name); }
    public string GetBannerSigilByName(string name) { return FileLocation(name); }
    public string GetAdvertisementImageByName(string name) { return FileLocation(name); }

    public bool DoesAdvertisementImageExist(string name)
    {
        return HasLoadedManifest && runtimeManifest.HasFileLocation(name);
    }

    public string GetAdvertisementHashByName(string name)
    {
        return DoesAdvertisementImageExist(name) ? runtimeManifest.GetHashForFile(name) : string.Empty;
    }

    /// <summary>
    /// The URL of the named content, or an empty string while no manifest is loaded yet.
    /// </summary>
    private string FileLocation(string name)
    {
        if (!HasLoadedManifest)
        {
            log.Warn("No manifest loaded yet to find " + name + " in");
            return string.Empty;
        }
        return runtimeManifest.GetFileLocation(name);
    }
    #endregion

    #region Loading Content
    /// <summary>
    /// Reads the content at the URL. Failure goes to onFailed, or to onLoaded with no bytes when
    /// there is no onFailed. With keepLoaded the bytes are kept for the next request.
    /// </summary>
    public void LoadContentAsync(string url, ContentLoaded onLoaded, ContentLoadFailed onFailed = null, bool keepLoaded = false)
    {
        StartCoroutine(LoadContentRoutine(url, onLoaded, onFailed, keepLoaded));
    }

    private IEnumerator LoadContentRoutine(string url, ContentLoaded onLoaded, ContentLoadFailed onFailed, bool keepLoaded)
    {
        byte[] bytes;
        string error = null;
        if (string.IsNullOrEmpty(url))
        {
            bytes = null;
            error = "No content to load";
        }
        else if (!loadedContent.TryGetValue(url, out bytes))
        {
            WWW www = new WWW(url);
            yield return www;
            if (string.IsNullOrEmpty(www.error))
            {
                bytes = www.bytes;
                if (keepLoaded)
                {
                    loadedContent[url] = bytes;
                }
            }
            else
            {
                error = www.error;
            }
        }

        if (error != null)
        {
            log.Warn("Could not load " + url + ": " + error);
            if (onFailed != null)
            {
                onFailed(url, error);
            }
            else
            {
                onLoaded(url, null);
            }
            yield break;
        }
        onLoaded(url, bytes);
    }

    /// <summary>
    /// Loads the asset bundle at the URL, or hands back the one already loaded from it; a bundle
    /// that cannot be loaded is handed over as null. With keepLoaded it stays until
    /// CleanLoadedBundles.
    /// </summary>
    public void LoadAssetbundleAsync(string url, BundleLoaded onLoaded, bool keepLoaded = false)
    {
        StartCoroutine(LoadAssetbundleRoutine(url, onLoaded, keepLoaded));
    }

    private IEnumerator LoadAssetbundleRoutine(string url, BundleLoaded onLoaded, bool keepLoaded)
    {
        AssetBundle bundle = null;
        if (!string.IsNullOrEmpty(url) && !loadedBundles.TryGetValue(url, out bundle))
        {
            WWW www = new WWW(url);
            yield return www;
            if (string.IsNullOrEmpty(www.error))
            {
                bundle = www.assetBundle;
                if (keepLoaded && bundle != null)
                {
                    loadedBundles[url] = bundle;
                }
            }
            else
            {
                log.Warn("Could not load asset bundle " + url + ": " + www.error);
            }
        }
        onLoaded(url, bundle);
    }

    public void CleanLoadedBundles()
    {
        foreach (AssetBundle bundle in loadedBundles.Values)
        {
            if (bundle != null)
            {
                bundle.Unload(false);
            }
        }
        loadedBundles.Clear();
    }

    public static UnityEngine.Object LoadGolemPrefab(string prefab, AssetBundle bundle)
    {
        if (bundle == null)
        {
            log.Error("No asset bundle holding golem prefab " + prefab);
            return null;
        }
        return bundle.Load(prefab, typeof(GameObject));
    }

    /// <summary>
    /// A tile's material is named after its set and id, e.g. "base_1_001".
    /// </summary>
    public static Material LoadTileMaterial(TileReference tileRef, AssetBundle bundle)
    {
        if (bundle == null)
        {
            log.Error("No asset bundle holding tile " + tileRef.setName + " " + tileRef.id);
            return null;
        }
        string materialName = string.Format("{0}_{1}_{2}", tileRef.setName, tileRef.setID, tileRef.id).ToLowerInvariant();
        return bundle.Load(materialName, typeof(Material)) as Material;
    }

    /// <summary>
    /// Answers the banner request once the banner data has loaded.
    /// </summary>
    public IEnumerator GetBannerData(int index, BannerPart bannerPart, BannerUtils.BannerDataRequestCallback callback)
    {
        while (!BannerUtils.bannersInitialized)
        {
            yield return null;
        }
        BannerUtils.GetBannerData(index, bannerPart, callback);
    }

    /// <summary>
    /// Hands the metadata of every golem, knight, relic and ancient one to the callback, reading
    /// the content files the first time it is asked for.
    /// </summary>
    public static void LoadMetaData(Action<GolemArcanaMetaData> callback)
    {
        if (metaData != null)
        {
            callback(metaData);
            return;
        }
        metaDataCallbacks.Add(callback);
        if (!metaDataLoading)
        {
            metaDataLoading = true;
            Instance.StartCoroutine(Instance.LoadMetaDataRoutine());
        }
    }

    private IEnumerator LoadMetaDataRoutine()
    {
        while (!Ready)
        {
            yield return null;
        }

        GolemArcanaMetaData loading = new GolemArcanaMetaData();
        foreach (string tag in GolemArcanaMetaData.CONTENT_TAGS)
        {
            foreach (string url in GetAllJSONDataFilesWithTag(tag))
            {
                WWW www = new WWW(url);
                yield return www;
                if (!string.IsNullOrEmpty(www.error))
                {
                    log.Error("Could not read metadata from " + url + ": " + www.error);
                    continue;
                }
                Hashtable json = fastJSON.JSON.Parse(System.Text.Encoding.UTF8.GetString(www.bytes)) as Hashtable;
                if (json == null)
                {
                    log.Error("No metadata in " + url);
                    continue;
                }
                loading.Add(tag, json);
            }
        }

        metaData = loading;
        metaDataLoading = false;
        List<Action<GolemArcanaMetaData>> callbacks = new List<Action<GolemArcanaMetaData>>(metaDataCallbacks);
        metaDataCallbacks.Clear();
        foreach (Action<GolemArcanaMetaData> callback in callbacks)
        {
            callback(metaData);
        }
    }
    #endregion
}
