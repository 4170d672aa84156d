/*
 * List entry previewing a whole banner preset built from frame, pattern, color and sigil indices.
 * SetData stores the indices and starts one data lookup per part, and each callback requests the
 * textures for its part. The pattern is drawn through a single masked material: the pattern
 * texture goes in as _MainTex, and a mask looked up by the frame's file name goes in as _AlphaTex.
 * The color tints the frame, and Select passes the entry to the creator.
 */
using UnityEngine;
using System.Collections;
using GolemArcana;

public class BannerCreatorPresetListWidgetV7 : UIModuleWidget
{
    [SerializeField]
    private UITexture frame;

    [SerializeField]
    private UITexture pattern;

    [SerializeField]
    private UITexture sigil;

    [SerializeField]
    private UISprite highlight;

    [SerializeField]
    private UILabel itemText;

    private Color chosenColor;

    public int presetIndex;

    public int frameIndex;

    public int patternIndex;

    public int colorIndex;

    public int sigilIndex;

    private bool initialized = false;

    private BannerCreatorModuleV7 bannerCreator;

    private Material maskMaterial;

    public void SetData(BannerCreatorModuleV7 bannerCreator, int presetIndex, int frameIndex, int patternIndex, int colorIndex, int sigilIndex, string text)
    {
        // The masked material is created once per entry and reused by later SetData calls.
        if (!initialized)
        {
            maskMaterial = new Material(Shader.Find("Custom/Transparent Colored Masked (SoftClip)"));
            initialized = true;
        }

        this.bannerCreator = bannerCreator;
        this.itemText.text = text;
        this.presetIndex = presetIndex;
        this.frameIndex = frameIndex;
        this.patternIndex = patternIndex;
        this.colorIndex = colorIndex;
        this.sigilIndex = sigilIndex;

        // A negative pattern index means no pattern: texture and material are cleared and no
        // lookup is made.
        if(patternIndex >= 0)
        {
            BannerUtils.GetBannerData(patternIndex, BannerPart.BannerPart_Pattern, PatternDataLoaded);
        }
        else
        {
            pattern.mainTexture = null;
            pattern.material = null;
        }

        // patternIndex is already set here; FrameDataLoaded reads it to decide whether to load the
        // mask.
        BannerUtils.GetBannerData(frameIndex, BannerPart.BannerPart_Frame, FrameDataLoaded);

        BannerUtils.GetBannerData(sigilIndex, BannerPart.BannerPart_Sigil, SigilDataLoaded);

        BannerUtils.GetBannerData(colorIndex, BannerPart.BannerPart_Color, ColorDataLoaded);
    }

    private void FrameDataLoaded(Hashtable data)
    {
        string filename = "Default";

        if (data != null)
        {
            filename = (string)data["Filename"];
        }

        TextureManager.RequestBannerFrameTexture(filename, AssignFrameTexture);

        if (patternIndex >= 0)
        {
            // The mask is requested under the frame's file name and becomes the pattern material's
            // alpha texture.
            TextureManager.RequestBannerMaskTexture(filename, AssignMaskTexture);
        }
        else
        {
            pattern.mainTexture = null;
            pattern.material = null;
        }
    }

    private void PatternDataLoaded(Hashtable data)
    {
        string filename = "Default";

        if (data != null)
        {
            filename = (string)data["Filename"];
        }

        TextureManager.RequestBannerPatternTexture(filename, AssignPatternTexture);
    }

    private void ColorDataLoaded(Hashtable data)
    {
        int red = 255, green = 255, blue = 255;

        if (data != null)
        {
            red = (int)(double)data["Red"];
            green = (int)(double)data["Green"];
            blue = (int)(double)data["Blue"];
        }

        // Each channel is divided by 255; missing data gives white.
        chosenColor = new Color(red / 255.0f, green / 255.0f, blue / 255.0f, 1.0f);

        this.SetColor(chosenColor);
    }

    private void SigilDataLoaded(Hashtable data)
    {
        string filename = "Default";

        if (data != null)
        {
            filename = (string)data["Filename"];
        }

        // Unlike the other banner widgets, this sigil file name gets no thumbnail prefix.
        TextureManager.RequestBannerSigilTexture(filename, AssignSigilTexture);
    }

    private void AssignFrameTexture(Texture2D texture)
    {
        frame.mainTexture = texture;
        frame.MarkAsChanged();
    }

    private void AssignMaskTexture(Texture2D texture)
    {
        // The material is detached, given the new texture and reattached, then MarkAsChanged flags
        // the widget.
        pattern.material = null;
        maskMaterial.SetTexture("_AlphaTex", texture);

        pattern.material = maskMaterial;
        pattern.MarkAsChanged();
    }

    private void AssignPatternTexture(Texture2D texture)
    {
        pattern.material = null;
        maskMaterial.SetTexture("_MainTex", texture);

        pattern.material = maskMaterial;
        pattern.MarkAsChanged();
    }

    private void AssignSigilTexture(Texture2D texture)
    {
        sigil.mainTexture = texture;
        sigil.SetDirty();
    }

    public void SetColor(int colorIndex)
    {
        this.colorIndex = colorIndex;
        BannerUtils.GetBannerData(colorIndex, BannerPart.BannerPart_Color, ColorDataLoaded);
    }

    public void SetColor(Color color)
    {
        // Only the frame is tinted; pattern and sigil keep their own colors.
        frame.color = color;
    }

    public void Select()
    {
        highlight.enabled = true;
        this.bannerCreator.OnPresetItemClicked(this);
    }

    public void Deselect()
    {
        highlight.enabled = false;
    }
}
