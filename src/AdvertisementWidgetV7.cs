/*
 * Shows rotating advertisement images in one UI slot and opens the shown ad's URL on click. Every
 * widget shares one static ad list, and any widget's Update can start the job that refetches it,
 * at most every ten minutes. Once every image request for a fetched list has called back, the next
 * StaticUpdate raises didUpdateList for the rest of that frame. Each widget then merges the ads
 * for its slot in OnListUpdated, and LateUpdate clears the flag. Each widget cycles its own ads
 * every ten seconds, falls back to a default texture, and shrinks images to fit its anchor.
 */
using System;
using System.Collections.Generic;
using ZENVORIA.Logging;
using UnityEngine;

public class AdvertisementWidgetV7 : UIModuleWidget
{
    /// <summary>
    /// Identifies an ad by URL, image name and slot; copies are compared field by field with
    /// IsSame.
    /// </summary>
    public struct Advertisement
    {
        public string url;
        public string imageName;
        public int slotNumber;

        public Advertisement(string url, string imageName, int slotNumber)
        {
            this.url = url;
            this.imageName = imageName;
            this.slotNumber = slotNumber;
        }

        public bool IsSame(Advertisement otherAd)
        {
            return otherAd.url == this.url && otherAd.imageName == this.imageName && otherAd.slotNumber == this.slotNumber;
        }

        public override string ToString()
        {
            return "Advertisement {" + imageName + ", " + url + "}";
        }
    }

    private static ILog log = Logger.GetLogger("AdvertisementWidgetV7");

    /// <summary>
    /// Shared by every widget instance; a non-empty fetch replaces it, and ads whose image fails to
    /// load are removed from it in place.
    /// </summary>
    private static List<Advertisement> advertisements = new List<Advertisement>();

    /// <summary>
    /// MinValue makes the first StaticUpdate after startup or CleanAdvertisements start a fetch at
    /// once, since the elapsed time far exceeds the interval.
    /// </summary>
    private static DateTime lastSyncTime = DateTime.MinValue;

    /// <summary>
    /// Texture callbacks set updateListReady; StaticUpdate turns it into didUpdateList, which stays
    /// true until the next LateUpdate.
    /// </summary>
    private static bool updateListReady = false;
    private static bool didUpdateList = false;

    public const double AD_CHECK_TIME_IN_MINUTES = 10f;

    public const double AD_CYCLE_TIME_IN_SECONDS = 10f;

    /// <summary>
    /// Resets all shared state, so the next widget Update refetches immediately.
    /// </summary>
    public static void CleanAdvertisements()
    {
        log.Debug("cleaning advertisements");
        lastSyncTime = DateTime.MinValue;

        advertisements.Clear();
        updateListReady = false;
        didUpdateList = false;
    }

    private static void StaticUpdate()
    {
        // Every X minutes, update the advertisements...
        if ((DateTime.UtcNow - lastSyncTime).TotalMinutes > AD_CHECK_TIME_IN_MINUTES)
        {
            log.Debug("Staring Ad Job");
            // The sync time is stamped when the job starts, not when it ends, so other widgets
            // calling StaticUpdate meanwhile start no second job within the interval.
            lastSyncTime = DateTime.UtcNow;

            GetAdvertisementsJob job = new GetAdvertisementsJob(delegate (List<Advertisement> newAdvertisements)
            {
                // A null or empty result keeps the previous list in use and signals no update.
                if (newAdvertisements == null || newAdvertisements.Count == 0)
                {
                    log.Debug("Received no ads this time, keep the others");
                    return;
                }
                advertisements = newAdvertisements;

                // Several ads can share one image, so each distinct name is requested once; the
                // completion counter below compares against this deduplicated count.
                List<string> imagesToLoad = new List<string>();
                foreach (Advertisement ad in advertisements)
                {
                    if (!imagesToLoad.Contains(ad.imageName))
                    {
                        imagesToLoad.Add(ad.imageName);
                    }
                }

                int imagesLoaded = 0;
                foreach (string image in imagesToLoad) //server advertisements
                {
                    GolemArcana.TextureManager.RequestAdvertisementTexture(image, delegate (Texture2D texture)
                    {
                        if (texture == null)
                        {
                            log.Warn("Failed to load ad: " + image + ", removing all ads using this image");
                            // Iterating backwards keeps indices valid while removing every ad that
                            // uses the failed image, so the merge at the update signal does not
                            // pick them up.
                            for (int i = advertisements.Count - 1; i >= 0; i--)
                            {
                                if (advertisements[i].imageName == image)
                                {
                                    advertisements.RemoveAt(i);
                                }
                            }
                        }
                        else
                        {
                            log.Debug("Loaded ad: " + image);
                        }

                        // Failures count too, so the update is signalled once every request has
                        // answered; with three distinct images it fires on the third callback.
                        imagesLoaded++;
                        if (imagesLoaded == imagesToLoad.Count)
                        {
                            updateListReady = true;
                        }
                    });
                }
            });

            // Note: We pass this to make sure that it isn't destroyed until the routine has finished...
            job.StartJob(SceneSingletonBehavior<GolemArcana.TextureManager>.Instance, null);
        }

        // Whichever widget's StaticUpdate runs first in a frame flips the flag before that widget
        // checks it, so it and every widget updated after it in that frame merge.
        if (updateListReady)
        {
            log.Debug("Letting Widgets Know Ads Are Ready!");
            updateListReady = false;
            didUpdateList = true;
        }
    }

    /// <summary>
    /// LateUpdate follows all Updates of a frame, so the update signal lasts one frame.
    /// </summary>
    private static void StaticLateUpdate()
    {
        didUpdateList = false;
    }



    [SerializeField]
    private UITexture texture;
    /// <summary>
    /// Fallback image and URL shown when this slot has no ads; SetData loads defaultTexture
    /// asynchronously.
    /// </summary>
    private Texture2D defaultTexture;
    private string defaultTextureName;
    private string defaultUrl;

    private int slotNumber = -1;

    private List<Advertisement> myAdvertisements = new List<Advertisement>();
    private DateTime lastCycle;
    /// <summary>
    /// CycleAds increments before use, so SetData's -1 makes the first cycle show index 0.
    /// </summary>
    private int currentAdIndex = 0;
    private string currentAdUrl;

    /// <summary>
    /// Bounds for SetTexture's shrink-to-fit; they stay 1 unless SetData finds an anchor.
    /// </summary>
    private int maxWidth = 1;
    private int maxHeight = 1;

    /// <summary>
    /// Resets the widget for a slot, pulls matching ads from the shared list at once, and runs a
    /// first cycle; lastCycle at MinValue makes that cycle fire immediately.
    /// </summary>
    public void SetData(int slotNumber, string defaultTextureName, string defaultUrl)
    {
        myAdvertisements.Clear();
        currentAdUrl = null;
        currentAdIndex = -1;
        lastCycle = DateTime.MinValue;
        defaultTexture = null;
        this.slotNumber = slotNumber;

        this.defaultTextureName = defaultTextureName;
        this.defaultUrl = defaultUrl;

        if (MyAnchor != null)
        {
            maxWidth = MyAnchor.width;
            maxHeight = MyAnchor.height;
        }

        OnListUpdated();

        CycleAds();

        // If no ad is known when the default arrives, lastCycle is reset so the next CycleAds
        // shows the default at once instead of up to ten seconds later.
        GolemArcana.TextureManager.RequestAdvertisementTexture(defaultTextureName, delegate (Texture2D texture)
        {
            if (texture != null)
            {
                log.Debug("Loaded Default Texture: " + defaultTextureName);
            }
            else
            {
                log.Warn("Failed to load Default Texture: " + defaultTextureName);
                return;
            }

            if (myAdvertisements.Count == 0)
            {
                log.Debug("Haven't found an ad yet, restarting cycle.");
                lastCycle = DateTime.MinValue;
            }

            defaultTexture = texture;
        });


    }

    /// <summary>
    /// currentAdUrl is set only when SetTexture applies an image and is cleared when the widget
    /// hides, so a click follows the displayed image.
    /// </summary>
    public void OnClicked()
    {
        if (!string.IsNullOrEmpty(currentAdUrl))
        {
            Application.OpenURL(currentAdUrl);
        }
    }
    public override void Update()
    {
        // StaticUpdate must precede the didUpdateList check so the widget that raises the flag
        // also merges in that frame.
        StaticUpdate();
        if (didUpdateList)
        {
            OnListUpdated();
        }

        CycleAds();

        base.Update();
    }

    public override void LateUpdate()
    {
        StaticLateUpdate();
        base.LateUpdate();
    }

    /// <summary>
    /// Removes ads missing from the shared list, then appends new ones for this slot, keeping the
    /// order of existing ads so cycling continues where it was.
    /// </summary>
    private void OnListUpdated()
    {
        // True when nothing was showable before the merge; if ads then appear, lastCycle is reset
        // so the first one shows at once.
        bool newTexture = (myAdvertisements.Count < 1 && defaultTexture == null);

        // Start by removing all advertisements that are no longer there...
        for (int i = myAdvertisements.Count - 1; i >= 0; i--)
        {
            Advertisement myAd = myAdvertisements[i];
            bool foundIt = false;
            foreach (Advertisement ad in advertisements)
            {
                if (myAd.IsSame(ad))
                {
                    foundIt = true;
                    break;
                }
            }
            if (!foundIt)
            {
                log.Debug("Removing ad " + myAd.imageName + " @ index " + i + " (slot " + slotNumber + ")");
                myAdvertisements.RemoveAt(i);
                // Shifts the index when the removed entry is at or before it; e.g. showing index 2
                // while index 1 goes gives 1, still that ad, and the next cycle shows the one
                // after.
                if (currentAdIndex >= i)
                {
                    log.Debug("Decrementing index (slot " + slotNumber + ")");
                    currentAdIndex--;
                }
            }
        }

        // Add all the advertisements that are new...
        for (int i = 0; i < advertisements.Count; i++)
        {
            Advertisement ad = advertisements[i];

            if (ad.slotNumber != slotNumber)
                continue;

            bool foundIt = false;
            foreach (Advertisement myAd in myAdvertisements)
            {
                if (myAd.IsSame(ad))
                {
                    foundIt = true;
                    break;
                }
            }

            if (!foundIt)
            {
                log.Debug("Got new ad! " + ad + " (slot " + slotNumber + ")");
                myAdvertisements.Add(ad);
            }
        }

        if (newTexture && myAdvertisements.Count > 0)
        {
            lastCycle = DateTime.MinValue;
        }
    }

    /// <summary>
    /// Every ten seconds it advances to the next ad, wrapping to 0, so three ads at index 2 go to
    /// 0. With no ads it shows the default texture, and with neither it hides the widget and clears
    /// the URL.
    /// </summary>
    private void CycleAds()
    {
        TimeSpan sinceLastCycle = DateTime.UtcNow - lastCycle;

        if (sinceLastCycle.TotalSeconds > AD_CYCLE_TIME_IN_SECONDS)
        {
            lastCycle = DateTime.UtcNow;
            if (myAdvertisements.Count > 0)
            {
                currentAdIndex++;
                if (currentAdIndex >= myAdvertisements.Count)
                {
                    currentAdIndex = 0;
                }

                texture.enabled = true;
                texture.gameObject.SetActive(true);

                // The callback captures this struct copy, so the URL stays paired with its image
                // even if the list changes meanwhile.
                Advertisement currentAd = myAdvertisements[currentAdIndex];

                GolemArcana.TextureManager.RequestAdvertisementTexture(currentAd.imageName, delegate (Texture2D textureToUse )
                {
                    SetTexture(textureToUse, currentAd.url);
                });

            }
            else if (defaultTexture != null)
            {
                SetTexture(defaultTexture, defaultUrl);
            }
            else
            {
                texture.enabled = false;
                texture.gameObject.SetActive(false);
                currentAdUrl = null;
            }
        }
    }

    /// <summary>
    /// Null or zero-sized textures are ignored, keeping the previous image and URL. Otherwise the
    /// widget takes the texture's pixel size and, if it exceeds the bounds, both sides are scaled
    /// by the smaller ratio; smaller images are never enlarged.
    /// </summary>
    private void SetTexture( Texture2D textureToUse, string url )
    {
        if (textureToUse == null || textureToUse.width == 0 || textureToUse.height == 0)
        {
            return;
        }

        texture.enabled = true;
        texture.gameObject.SetActive(true);

        texture.mainTexture = textureToUse;

        // Resize the ad to fit in the specified space...
        texture.MakePixelPerfect();
        texture.ResizeCollider();

        // A 400x200 image in a 300x300 space gives ratios 0.75 and 1.5, so it becomes 300x150.
        float widthScale = (float)maxWidth / texture.width;
        float heightScale = (float)maxHeight / texture.height;

        if (widthScale < 1.0f || heightScale < 1.0f)
        {
            float scale = 1.0f;
            if (widthScale < heightScale)
            {
                scale = widthScale;
            }
            else
            {
                scale = heightScale;
            }

            texture.width = (int)(scale * texture.width);
            texture.height = (int)(scale * texture.height);
        }

        currentAdUrl = url;
    }
}
