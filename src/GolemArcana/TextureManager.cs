/*
 * Caches UI textures in ten static dictionaries, one per texture kind, each keyed by the file path
 * ContentManager resolves from an image name. Static Request methods forward to the scene
 * instance, which resolves the path and calls RetrieveTexture: a cached texture goes straight to
 * the callback, otherwise a buffered ContentManager process loads the bytes asynchronously, builds
 * a Texture2D, stores it and then invokes the callback. Unload and clear methods destroy cached
 * textures and drop their entries, sparing those whose bare file name is in the shared persistence
 * list set through ToggleTexturePersistence. The stores are static, and the component itself is
 * kept across scene loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using ZENVORIA.Logging;

namespace GolemArcana {
/// <summary>
/// Helper class to encapsulate logic related to textures
/// </summary>
public class TextureManager : SceneSingletonBehavior<TextureManager> {
    /// <summary>
    /// Receives the loaded or cached texture, or null when the path is empty, the load reports an
    /// error, or an advertisement image does not exist.
    /// </summary>
    public delegate void TextureLoadCallback(Texture2D texture);

    /// <summary>
    /// Chooses which store a call works on; the banner frame, mask, pattern and sigil requests all
    /// fill the Banner store.
    /// </summary>
    public enum TextureType {
        KnightPortrait,
        AncientOnePortrait,
        GolemPortrait,
        RelicPortrait,
        ConstructSilhouette,
        ConstructPortrait,
        Advertisement,
        Popup,
        HelpSlide,
        Banner
    }

    /// <summary>
    /// Only the starting size of each new Texture2D; LoadImage then resizes the texture to the
    /// decoded image, so images of other sizes keep their own dimensions.
    /// </summary>
    const int PORTRAIT_WIDTH = 412;
    const int PORTRAIT_HEIGHT = 515;

    private static ILog log = ZENVORIA.Logging.Logger.GetLogger("TextureManager");

    // texture stores
    private static Dictionary<string, Texture2D> knightTextures = new Dictionary<string, Texture2D>();
    /// <summary>
    /// Every store maps a resolved file path, not the requested image name, to its texture, and
    /// entries are added only by RetrieveTexture.
    /// </summary>
    private static Dictionary<string, Texture2D> ancientOneTextures = new Dictionary<string, Texture2D>();
    private static Dictionary<string, Texture2D> golemTextures = new Dictionary<string, Texture2D>();
    private static Dictionary<string, Texture2D> relicTextures = new Dictionary<string, Texture2D>();
    private static Dictionary<string, Texture2D> constructSilhouettes = new Dictionary<string, Texture2D>();
    private static Dictionary<string, Texture2D> constructPortraits = new Dictionary<string, Texture2D>();
    private static Dictionary<string, Texture2D> advertisementTextures = new Dictionary<string, Texture2D>();
    private static Dictionary<string, Texture2D> popupTextures = new Dictionary<string, Texture2D>();
    private static Dictionary<string, Texture2D> helpSlideTextures = new Dictionary<string, Texture2D>();
    private static Dictionary<string, Texture2D> bannerTextures = new Dictionary<string, Texture2D>();

    /// <summary>
    /// Image names marked persistent, one list shared by all ten stores; it is matched against a
    /// cache key's file name with directory and extension stripped, so it should hold bare names.
    /// </summary>
    private static List<string> persistentTextures = new List<string>();

    //-------------
    // API Methods
    //-------------

    public override void Awake() {
        // Both the component and its GameObject are kept across scene loads before the base
        // singleton setup runs.
        GameObject.DontDestroyOnLoad(this);
        GameObject.DontDestroyOnLoad(gameObject);

        base.Awake();
    }

    /// <summary>
    /// Clears all loaded textures. Do NOT call this unless you also set all LAZY art loaded objects to null!
    /// </summary>
    public static void ClearAllLoadedTextures(bool includeAdvertisments) {
        SceneSingletonBehavior<TextureManager>.Instance._ClearAllLoadedTextures(includeAdvertisments);
    }

    /// <summary>
    /// For each store, non-persistent textures are destroyed and then the whole store is cleared,
    /// so persistent textures stay alive but leave the cache, and a later request for one loads a
    /// fresh copy under the same key.
    /// </summary>
    private void _ClearAllLoadedTextures(bool includeAdvertisments) {
        // clear known textures
        foreach (KeyValuePair<string, Texture2D> count in knightTextures) {
            if (TextureIsPersistent(count.Key) == true) continue;
            GameObject.Destroy(count.Value);
        }
        knightTextures.Clear();
        foreach (KeyValuePair<string, Texture2D> count in ancientOneTextures) {
            if (TextureIsPersistent(count.Key) == true) continue;
            GameObject.Destroy(count.Value);
        }
        ancientOneTextures.Clear();
        foreach (KeyValuePair<string, Texture2D> count in golemTextures) {
            if (TextureIsPersistent(count.Key) == true) continue;
            GameObject.Destroy(count.Value);
        }
        golemTextures.Clear();
        foreach (KeyValuePair<string, Texture2D> count in relicTextures) {
            if (TextureIsPersistent(count.Key) == true) continue;
            GameObject.Destroy(count.Value);
        }
        relicTextures.Clear();
        foreach (KeyValuePair<string, Texture2D> count in constructSilhouettes) {
            if (TextureIsPersistent(count.Key) == true) continue;
            GameObject.Destroy(count.Value);
        }
        constructSilhouettes.Clear();
        foreach (KeyValuePair<string, Texture2D> count in constructPortraits) {
            if (TextureIsPersistent(count.Key) == true) continue;
            GameObject.Destroy(count.Value);
        }
        constructPortraits.Clear();
        // Advertisement textures, persistent or not, are left loaded and cached unless
        // includeAdvertisments is true.
        if (includeAdvertisments == true) {
            foreach (KeyValuePair<string, Texture2D> count in advertisementTextures) {
                if (TextureIsPersistent(count.Key) == true) continue;
                GameObject.Destroy(count.Value);
            }
            advertisementTextures.Clear();
        }
        foreach (KeyValuePair<string, Texture2D> count in popupTextures) {
            if (TextureIsPersistent(count.Key) == true) continue;
            GameObject.Destroy(count.Value);
        }
        popupTextures.Clear();
        foreach (KeyValuePair<string, Texture2D> count in helpSlideTextures) {
            if (TextureIsPersistent(count.Key) == true) continue;
            GameObject.Destroy(count.Value);
        }
        helpSlideTextures.Clear();
        foreach (KeyValuePair<string, Texture2D> count in bannerTextures) {
            if (TextureIsPersistent(count.Key) == true) continue;
            GameObject.Destroy(count.Value);
        }
        bannerTextures.Clear();
    }

    /// <summary>
    /// Unloads the specified Texture2D from memory.
    /// </summary>
    public static void UnloadTexture(Texture2D texture) {
        // Both Unload overloads end in CleanUpSingleTexture, so persistent textures survive them
        // as well.
        SceneSingletonBehavior<TextureManager>.Instance._UnloadTexture(texture);
    }

    /// <summary>
    /// Unloads the specified Texture2D from memory.
    /// </summary>
    public static void UnloadTexture(TextureManager.TextureType type, string imageName) {
        SceneSingletonBehavior<TextureManager>.Instance._UnloadTexture(type, imageName);
    }

    private void _UnloadTexture(Texture2D texture) {
        // Scans the stores in this fixed order and unloads only the first entry holding this exact
        // texture object; a texture found in no store is ignored.
        foreach (Dictionary<string, Texture2D> current in new Dictionary<string, Texture2D>[] {
            knightTextures, ancientOneTextures, golemTextures, relicTextures, constructSilhouettes, constructPortraits, advertisementTextures, popupTextures, helpSlideTextures, bannerTextures
        }) {
            foreach (KeyValuePair<string, Texture2D> pair in current) {
                if (pair.Value != texture) continue;

                // found the texture we are looking for
                CleanUpSingleTexture(current, pair.Key);
                // Returning right after the entry is removed keeps the foreach from advancing over
                // a dictionary that has just been modified, which would throw
                // InvalidOperationException.
                return;
            }
        }
    }

    /// <summary>
    /// Each case resolves imageName with the same lookup its request method used, so the computed
    /// path matches the cache key; a name whose path was never loaded finds no entry and nothing is
    /// destroyed.
    /// </summary>
    private void _UnloadTexture(TextureManager.TextureType type, string imageName) {
        switch (type) {
        case TextureType.KnightPortrait:
            CleanUpSingleTexture(knightTextures, LazySingletonBehavior<ContentManager>.Instance.GetPortraitByName(imageName));
            break;
        case TextureType.AncientOnePortrait:
            CleanUpSingleTexture(ancientOneTextures, LazySingletonBehavior<ContentManager>.Instance.GetPortraitByName(imageName));
            break;
        case TextureType.GolemPortrait:
            CleanUpSingleTexture(golemTextures, LazySingletonBehavior<ContentManager>.Instance.GetPortraitByName(imageName));
            break;
        case TextureType.RelicPortrait:
            CleanUpSingleTexture(relicTextures, LazySingletonBehavior<ContentManager>.Instance.GetPortraitByName(imageName));
            break;
        case TextureType.ConstructSilhouette:
            CleanUpSingleTexture(constructSilhouettes, LazySingletonBehavior<ContentManager>.Instance.GetSilhouetteByName(imageName));
            break;
        case TextureType.ConstructPortrait:
            CleanUpSingleTexture(constructPortraits, LazySingletonBehavior<ContentManager>.Instance.GetPortraitByName(imageName));
            break;
        case TextureType.Advertisement:
            CleanUpSingleTexture(advertisementTextures, LazySingletonBehavior<ContentManager>.Instance.GetAdvertisementImageByName(imageName));
            break;
        case TextureType.Popup:
            CleanUpSingleTexture(popupTextures, LazySingletonBehavior<ContentManager>.Instance.GetPopupImageByName(imageName));
            break;
        case TextureType.HelpSlide:
            CleanUpSingleTexture(helpSlideTextures, LazySingletonBehavior<ContentManager>.Instance.GetHelpSlideImageByName(imageName));
            break;
        case TextureType.Banner:
            CleanUpSingleTexture(bannerTextures, LazySingletonBehavior<ContentManager>.Instance.GetHelpSlideImageByName(imageName));
            break;
        }
    }

    /// <summary>
    /// Persistence is checked before the lookup, so a persistent key is neither destroyed nor
    /// removed, and a key not in source is a no-op. Unity defers Destroy to the end of the frame,
    /// but the entry leaves the dictionary at once.
    /// </summary>
    private void CleanUpSingleTexture(Dictionary<string, Texture2D> source, string key) {
        if (TextureIsPersistent(key) == true) return;

        // remove the texture from the dictionary
        Texture2D texture;
        if (source.TryGetValue(key, out texture) == true) {
            GameObject.Destroy(texture);
            source.Remove(key);
        }
    }

    /// <summary>
    /// Dispatches on type through _instance, so the scene instance must already exist; each loader
    /// resolves its own path and then shares RetrieveTexture's caching.
    /// </summary>
    public static void RequestTextureByType(TextureType type, string imageName, TextureLoadCallback callback) {
        switch (type) {
        case TextureType.KnightPortrait:
            SceneSingletonBehavior<TextureManager>._instance._RequestKnightTexture(imageName, callback);
            break;
        case TextureType.AncientOnePortrait:
            SceneSingletonBehavior<TextureManager>._instance._RequestAncientOneTexture(imageName, callback);
            break;
        case TextureType.GolemPortrait:
            SceneSingletonBehavior<TextureManager>._instance._RequestGolemTexture(imageName, callback);
            break;
        case TextureType.RelicPortrait:
            SceneSingletonBehavior<TextureManager>._instance._RequestRelicPortraitTexture(imageName, callback);
            break;
        case TextureType.ConstructSilhouette:
            SceneSingletonBehavior<TextureManager>._instance._RequestConstructSilhouetteTexture(imageName, callback);
            break;
        case TextureType.ConstructPortrait:
            SceneSingletonBehavior<TextureManager>._instance._RequestConstructPortraitTexture(imageName, callback);
            break;
        case TextureType.Advertisement:
            SceneSingletonBehavior<TextureManager>._instance._RequestAdvertisementTexture(imageName, callback);
            break;
        case TextureType.Popup:
            SceneSingletonBehavior<TextureManager>._instance._RequestPopupTexture(imageName, callback);
            break;
        case TextureType.HelpSlide:
            SceneSingletonBehavior<TextureManager>._instance._RequestHelpSlideTexture(imageName, callback);
            break;
        }
    }

    public static void RequestKnightTexture(string image, TextureLoadCallback callback) {
        SceneSingletonBehavior<TextureManager>._instance._RequestKnightTexture(image, callback);
    }

    private void _RequestKnightTexture(string image, TextureLoadCallback callback) {
        // Knight, ancient one, golem, relic and construct portraits all resolve through
        // GetPortraitByName but are cached in separate stores, so one image requested in two roles
        // is loaded and held twice.
        string path = LazySingletonBehavior<ContentManager>.Instance.GetPortraitByName(image);
        RetrieveTexture(knightTextures, image, path, callback);
    }

    public static void RequestAncientOneTexture(string image, TextureLoadCallback callback) {
        SceneSingletonBehavior<TextureManager>._instance._RequestAncientOneTexture(image, callback);
    }

    private void _RequestAncientOneTexture(string image, TextureLoadCallback callback) {
        string path = LazySingletonBehavior<ContentManager>.Instance.GetPortraitByName(image);
        RetrieveTexture(ancientOneTextures, image, path, callback);
    }

    public static void RequestGolemTexture(string image, TextureLoadCallback callback) {
        SceneSingletonBehavior<TextureManager>._instance._RequestGolemTexture(image, callback);
    }

    private void _RequestGolemTexture(string image, TextureLoadCallback callback) {
        string path = LazySingletonBehavior<ContentManager>.Instance.GetPortraitByName(image);
        RetrieveTexture(golemTextures, image, path, callback);
    }

    public static void RequestRelicPortraitTexture(string image, TextureLoadCallback callback) {
        SceneSingletonBehavior<TextureManager>._instance._RequestRelicPortraitTexture(image, callback);
    }

    private void _RequestRelicPortraitTexture(string image, TextureLoadCallback callback) {
        string path = LazySingletonBehavior<ContentManager>.Instance.GetPortraitByName(image);
        RetrieveTexture(relicTextures, image, path, callback);
    }

    public static void RequestConstructSilhouetteTexture(string image, TextureLoadCallback callback) {
        SceneSingletonBehavior<TextureManager>._instance._RequestConstructSilhouetteTexture(image, callback);
    }

    private void _RequestConstructSilhouetteTexture(string image, TextureLoadCallback callback) {
        // Silhouettes are the one construct kind resolved through GetSilhouetteByName instead of
        // the portrait lookup.
        string path = LazySingletonBehavior<ContentManager>.Instance.GetSilhouetteByName(image);
        RetrieveTexture(constructSilhouettes, image, path, callback);
    }

    public static void RequestConstructPortraitTexture(string image, TextureLoadCallback callback) {
        SceneSingletonBehavior<TextureManager>._instance._RequestConstructPortraitTexture(image, callback);
    }

    private void _RequestConstructPortraitTexture(string image, TextureLoadCallback callback) {
        string path = LazySingletonBehavior<ContentManager>.Instance.GetPortraitByName(image);
        RetrieveTexture(constructPortraits, image, path, callback);
    }

    public static void RequestAdvertisementTexture(string image, TextureLoadCallback callback) {
        SceneSingletonBehavior<TextureManager>._instance._RequestAdvertisementTexture(image, callback);
    }

    private void _RequestAdvertisementTexture(string image, TextureLoadCallback callback) {
        // An advertisement ContentManager reports as missing gets null at once, with no path
        // lookup, load or cache entry.
        if (LazySingletonBehavior<ContentManager>.Instance.DoesAdvertisementImageExist(image) == false) {
            callback.Invoke(null);
        } else {
            string path = LazySingletonBehavior<ContentManager>.Instance.GetAdvertisementImageByName(image);
            RetrieveTexture(advertisementTextures, image, path, callback);
        }
    }

    public static void RequestPopupTexture(string image, TextureLoadCallback callback) {
        SceneSingletonBehavior<TextureManager>._instance._RequestPopupTexture(image, callback);
    }

    private void _RequestPopupTexture(string image, TextureLoadCallback callback) {
        string path = LazySingletonBehavior<ContentManager>.Instance.GetPopupImageByName(image);
        RetrieveTexture(popupTextures, image, path, callback);
    }

    public static void RequestHelpSlideTexture(string image, TextureLoadCallback callback) {
        SceneSingletonBehavior<TextureManager>._instance._RequestHelpSlideTexture(image, callback);
    }

    private void _RequestHelpSlideTexture(string image, TextureLoadCallback callback) {
        string path = LazySingletonBehavior<ContentManager>.Instance.GetHelpSlideImageByName(image);
        RetrieveTexture(helpSlideTextures, image, path, callback);
    }

    public static void RequestBannerFrameTexture(string image, TextureLoadCallback callback) {
        SceneSingletonBehavior<TextureManager>._instance._RequestBannerFrameTexture(image, callback);
    }

    private void _RequestBannerFrameTexture(string image, TextureLoadCallback callback) {
        // Frame, mask, pattern and sigil each resolve with their own lookup but share
        // bannerTextures; keys are full paths, so two parts only share an entry when their lookups
        // return the same path.
        string path = LazySingletonBehavior<ContentManager>.Instance.GetBannerFrameByName(image);
        RetrieveTexture(bannerTextures, image, path, callback);
    }

    public static void RequestBannerMaskTexture(string image, TextureLoadCallback callback) {
        SceneSingletonBehavior<TextureManager>._instance._RequestBannerMaskTexture(image, callback);
    }

    private void _RequestBannerMaskTexture(string image, TextureLoadCallback callback) {
        string path = LazySingletonBehavior<ContentManager>.Instance.GetBannerMaskByName(image);
        RetrieveTexture(bannerTextures, image, path, callback);
    }

    public static void RequestBannerPatternTexture(string image, TextureLoadCallback callback) {
        SceneSingletonBehavior<TextureManager>._instance._RequestBannerPatternTexture(image, callback);
    }

    private void _RequestBannerPatternTexture(string image, TextureLoadCallback callback) {
        string path = LazySingletonBehavior<ContentManager>.Instance.GetBannerPatternByName(image);
        RetrieveTexture(bannerTextures, image, path, callback);
    }

    public static void RequestBannerSigilTexture(string image, TextureLoadCallback callback) {
        SceneSingletonBehavior<TextureManager>._instance._RequestBannerSigilTexture(image, callback);
    }

    private void _RequestBannerSigilTexture(string image, TextureLoadCallback callback) {
        string path = LazySingletonBehavior<ContentManager>.Instance.GetBannerSigilByName(image);
        RetrieveTexture(bannerTextures, image, path, callback);
    }

    /// <summary>
    /// Checks the persistence list to determine whether the texture should not be unloaded and should be forever persistent during this session
    /// </summary>
    private static bool TextureIsPersistent(string path) {
        // Strips directory and extension before matching, e.g. a key art/hero.png checks for hero;
        // a null key gives null, which never matches because empty names are rejected before they
        // reach the list.
        string imageID = Path.GetFileNameWithoutExtension(path);
        return persistentTextures.Contains(imageID);
    }

    /// <summary>
    /// The type only has to have a case below; the name goes into the single shared list, so
    /// marking it for one type protects a file with that name in every store. Textures already
    /// loaded are not reloaded or changed.
    /// </summary>
    public static void ToggleTexturePersistence(TextureType type, string image, bool persistent) {
        // A null or empty name is ignored without logging.
        if (string.IsNullOrEmpty(image) == true) return;

        Dictionary<string, Texture2D> container = null;
        switch (type) {
        case TextureType.KnightPortrait:
            container = knightTextures;
            break;
        case TextureType.AncientOnePortrait:
            container = ancientOneTextures;
            break;
        case TextureType.GolemPortrait:
            container = golemTextures;
            break;
        case TextureType.RelicPortrait:
            container = relicTextures;
            break;
        case TextureType.ConstructSilhouette:
            container = constructSilhouettes;
            break;
        case TextureType.ConstructPortrait:
            container = constructPortraits;
            break;
        case TextureType.Advertisement:
            container = advertisementTextures;
            break;
        case TextureType.Popup:
            container = popupTextures;
            break;
        case TextureType.HelpSlide:
            container = helpSlideTextures;
            break;
        // Any other type logs an error, leaves container null and so leaves the list unchanged.
        default:
            log.Error("Uknown texture type requested to be marked persistent " + type);
            break;
        }
        if (container != null) {
            if (persistent == true) {
                // Adding only when absent keeps one copy per name, so the single Remove below
                // fully clears it.
                if (persistentTextures.Contains(image) == false) {
                    persistentTextures.Add(image);
                }
            }
            else if (persistentTextures.Contains(image) == true) {
                persistentTextures.Remove(image);
            }
        }
    }

    /// <summary>
    /// image is the requested name and appears only in the error message; filename is the resolved
    /// path and is the cache key. A cached texture reaches the callback before this returns,
    /// otherwise it arrives later from the load delegates.
    /// </summary>
    private void RetrieveTexture(Dictionary<string, Texture2D> container, string image, string filename, TextureLoadCallback callback) {
        // An unresolved path is logged and reported as null without queuing a load or touching the
        // cache.
        if (string.IsNullOrEmpty(filename) == true) {
            log.Error("Cannot load NULL image " + image);
            if (callback != null) {
                callback.Invoke(null);
            }
            return;
        }

        // The check runs when the request is made, so two requests for the same uncached path both
        // queue a load, and the one finishing second takes the duplicate branch below.
        if (container.ContainsKey(filename) == false) {
            // The load is queued on ContentManager instead of starting now, with filename passed
            // as the process argument.
            LazySingletonBehavior<ContentManager>.Instance.AddBufferedProcess(
                delegate () {
                    // Inside the queued delegate the path is read back from the current buffered
                    // process's first argument, not from the captured filename.
                    ContentManager.BufferedProcess info = LazySingletonBehavior<ContentManager>.Instance.CurrentBufferedProcess;
                    string file = (string)info.args[0];

                    LazySingletonBehavior<ContentManager>.Instance.LoadContentAsync(file,
                    delegate (string url, byte[] bytes) {
                        // Another load of this file has already stored a texture, so that texture
                        // is handed back and the bytes just downloaded are not used.
                        if (container.ContainsKey(file) == true && container[file] != null) {
                            log.Debug("Mulitple load detected of file " + file + " this is VERY INEFFICENT");
                            if (callback != null) {
                                callback.Invoke(container[file]);
                            }
                        } else {
                            // The width and height here are only a placeholder until LoadImage
                            // replaces them with the decoded image's size.
                            Texture2D newTexture = new Texture2D(PORTRAIT_WIDTH, PORTRAIT_HEIGHT);
                            newTexture.LoadImage(bytes);
                            // Zero mip bias and anisotropic level 2 apply to every cached texture,
                            // whatever its kind.
                            newTexture.mipMapBias = 0.0f;
                            newTexture.anisoLevel = 2;
                            container[file] = newTexture;
                            if (callback != null) {
                                callback.Invoke(newTexture);
                            }
                        }

                        // The buffered process is finished on success here and on error below, so
                        // it is closed whatever the outcome.
                        LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
                    },
                    delegate (string url, string error) {
                        log.Error(filename + " content load error " + error);
                        if (callback != null) {
                            callback.Invoke(null);
                        }

                        // Nothing is cached on error, so a later request for the same path queues
                        // a new load.
                        LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
                    }, true);
                }, filename);
        } else if (callback != null) {
            // Already cached: the stored texture is handed over immediately, without queuing
            // anything.
            callback.Invoke(container[filename]);
        }
    }
}
}
