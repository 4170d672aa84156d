/*
 * List entry for one banner frame, pattern or sigil. SetData records the part and index and asks
 * BannerUtils for that entry's data. The matching callback labels the entry with its name and
 * requests the texture, which ImageLoaded assigns. Select highlights the entry and routes it to
 * the creator's handler for its part.
 */
using UnityEngine;
using System.Collections;
using GolemArcana;

public class BannerCreatorPartListWidgetV7 : UIModuleWidget
{
    [SerializeField]
    private UITexture image;

    [SerializeField]
    private UISprite imageBacking;

    [SerializeField]
    private UISprite highlight;

    [SerializeField]
    private UILabel itemText;

    private BannerPart bannerPart;

    public int itemIndex;

    private BannerCreatorModuleV7 bannerCreator;

    public void SetData(BannerCreatorModuleV7 bannerCreator, BannerPart bannerPart, int idx)
    {
        this.bannerCreator = bannerCreator;
        this.bannerPart = bannerPart;
        this.itemIndex = idx;
    
        // Other part values request nothing and leave the backing unchanged.
        switch (this.bannerPart)
        {
            case BannerPart.BannerPart_Frame:
                BannerUtils.GetBannerData(itemIndex, BannerPart.BannerPart_Frame, FrameDataLoaded);
                this.imageBacking.enabled = false;
                break;
            case BannerPart.BannerPart_Pattern:
                // A negative pattern index is the empty choice: labelled NONE, backing shown, no
                // lookup.
                if (itemIndex < 0)
                {
                    this.itemText.text = "NONE";
                    this.imageBacking.enabled = true;
                }
                else
                {
                    BannerUtils.GetBannerData(itemIndex, BannerPart.BannerPart_Pattern, PatternDataLoaded);
                    this.imageBacking.enabled = true;
                }
                break;
            case BannerPart.BannerPart_Sigil:
                BannerUtils.GetBannerData(itemIndex, BannerPart.BannerPart_Sigil, SigilDataLoaded);
                this.imageBacking.enabled = false;
                break;
        }
    }

    private void FrameDataLoaded(Hashtable data)
    {
        // Missing data loads the Default texture under an empty label; patterns and sigils use the
        // same fallback.
        string filename = "Default";
        string assetName = string.Empty;

        if (data != null)
        {
            filename = (string)data["Filename"];
            assetName = (string)data["Name"];
        }

        this.itemText.text = assetName;

        TextureManager.RequestBannerFrameTexture(filename, ImageLoaded);
    }

    private void PatternDataLoaded(Hashtable data)
    {
        string filename = "Default";
        string patternName = string.Empty;

        if (data != null)
        {
            filename = (string)data["Filename"];
            patternName = (string)data["Name"];
        }

        this.itemText.text = patternName;

        TextureManager.RequestBannerPatternTexture(filename, ImageLoaded);
    }

    private void SigilDataLoaded(Hashtable data)
    {
        string filename = "Default";
        string sigilName = string.Empty;

        if (data != null)
        {
            filename = (string)data["Filename"];
            sigilName = (string)data["Name"];
        }

        // Only sigils use the thumbnail variant of the file.
        filename = BannerUtils.THUMBSTRING + filename;

        TextureManager.RequestBannerSigilTexture(filename, ImageLoaded);

        this.itemText.text = sigilName;
    }

    public void ImageLoaded(Texture2D texture)
    {
        this.image.mainTexture = texture;
    }

    public void SetColor(Color color)
    {
        this.image.color = color;
    }

    /// <summary>
    /// Highlights before notifying the creator; parts other than the three handled ones call no
    /// handler.
    /// </summary>
    public void Select()
    {
        highlight.enabled = true;

        switch (bannerPart)
        {
            case BannerPart.BannerPart_Frame:
                this.bannerCreator.OnFrameItemClicked(this);
                break;
            case BannerPart.BannerPart_Pattern:
                this.bannerCreator.OnPatternItemClicked(this);
                break;
            case BannerPart.BannerPart_Sigil:
                this.bannerCreator.OnSigilItemClicked(this);
                break;
        }
    }

    public void Deselect()
    {
        highlight.enabled = false;
    }
}
