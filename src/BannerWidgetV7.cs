using UnityEngine;
using System.Collections;
using GolemArcana;

/// <summary>
/// Composes a banner from a frame, a masked pattern, a tint and a sigil, each fetched
/// asynchronously; IsLoaded turns true only once every part has reported back.
/// </summary>
public class BannerWidgetV7 : UIModuleWidget {

    [SerializeField]
    private UITexture bannerFrame;
    [SerializeField]
    private UITexture bannerMask;
    [SerializeField]
    private UITexture bannerSigil;

    private bool initialized = false;
    private bool frameLoaded = false;
    private bool maskLoaded = false;
    private bool patternLoaded = false;
    private bool colorLoaded = false;
    private bool sigilLoaded = false;

    private Material maskMaterial;

    private Color bannerColor = Color.white;
    private int frameIndex = -1;
    private int patternIndex = -1;
    private int colorIndex = -1;
    private int sigilIndex = -1;

    private bool isPrint = false;

    /// <summary>
    /// Gets the banner data represented in the mixed banner.
    /// </summary>
    /// <returns>The banner data.</returns>
    public int[] CurrentBannerData {
        // Six slots to match the stored banner data layout; the last two are always -1 here.
        get { return new int[] { frameIndex, patternIndex, colorIndex, sigilIndex, -1, -1 }; }
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="BannerWidgetV7"/> is fully loaded.
    /// </summary>
    /// <value><c>true</c> if is loaded; otherwise, <c>false</c>.</value>
    public bool IsLoaded {
        get {
            return frameLoaded && maskLoaded && patternLoaded && colorLoaded && sigilLoaded;
        }
    }

    /// <summary>
    /// Missing banner data falls back to all -1, so the pattern is cleared and the colour and sigil
    /// come from the player number and faction.
    /// </summary>
    public void SetData(ArmyMakeup makeup,int playerNumber = -1) {
        int[] tmpData = new int[] { -1, -1, -1, -1, -1, -1 };
        if (makeup.bannerData != null) {
            tmpData = makeup.bannerData;
        }
        // Flags are cleared before requesting parts so IsLoaded cannot report true for the
        // previous banner while new parts are in flight.
        frameLoaded = false;
        maskLoaded = false;
        patternLoaded = false;
        colorLoaded = false;
        sigilLoaded = false;

        SetData(tmpData[0], tmpData[1], tmpData[2], tmpData[3], makeup.declaredFaction, playerNumber);
    }

    /// <summary>
    /// data from the server about the desired banner
    /// </summary>
    public void SetData(int frameIndex, int patternIndex, int colorIndex, int sigilIndex, Faction armyFaction, int playerNumber, bool isPrint = false) {
        // The masked material is created once and reused; later pattern and mask callbacks write
        // their textures into this same instance.
        if (!initialized) {
            maskMaterial = null;
            maskMaterial = new Material(Shader.Find("Custom/Transparent Colored Masked"));
            initialized = true;
        }
        frameLoaded = false;
        maskLoaded = false;
        patternLoaded = false;
        colorLoaded = false;
        sigilLoaded = false;
		this.isPrint = isPrint;
        this.frameIndex = frameIndex;
        this.patternIndex = patternIndex;
        this.colorIndex = colorIndex;
        this.sigilIndex = sigilIndex;

        if (patternIndex >= 0)
        {
            BannerUtils.GetBannerData(patternIndex, BannerPart.BannerPart_Pattern, PatternDataLoaded);
        }
        else
        {
            bannerMask.mainTexture = null;
            bannerMask.material = null;
            maskLoaded = true;
            patternLoaded = true;
        }

        // The frame is always requested, even at -1; its callback also requests the mask with the
        // frame's filename, so mask loading depends on the frame lookup.
        BannerUtils.GetBannerData(frameIndex, BannerPart.BannerPart_Frame, FrameDataLoaded);
        if(sigilIndex >= 0)
        {
            BannerUtils.GetBannerData(sigilIndex, BannerPart.BannerPart_Sigil, SigilDataLoaded);
        }
        else if(armyFaction != Faction.Faction_None)
        {
            // With no explicit sigil, the faction sigil is used by offsetting the faction value,
            // and the stored index is updated so CurrentBannerData reports it.
            int armyFactionIndex = (int)armyFaction + BannerUtils.FACTION_INDEX_OFFSET;
            this.sigilIndex = armyFactionIndex;
            BannerUtils.GetBannerData(armyFactionIndex, BannerPart.BannerPart_Sigil, SigilDataLoaded);
        }
        else
        {
            sigilLoaded = true;
        }

        if(colorIndex >= 0)
        {
            BannerUtils.GetBannerData(colorIndex, BannerPart.BannerPart_Color, ColorDataLoaded);
        }
        else if(playerNumber >= 0)
        {
            // playerNumber indexes playerColors directly, so it must be within that array's range.
            Color playerColor = GolemUtils.playerColors[playerNumber];
            SetColor(playerColor);
        }
        else
        {
            SetColor(Color.white);
        }
    }

    /// <summary>
    /// Handler for the BannerFrame section
    /// </summary>
    /// <param name="data"></param>
    private void FrameDataLoaded(Hashtable data)
    {
        //parse the name of the texture to load
        string filename = "Default";
        if (data != null) {
            filename = (string)data["Filename"];
        }
        
		// Print banners use a prefixed filename, applied after the "Default" fallback so a missing
		// entry still gets the print variant.
		if(isPrint)
		{
			filename = BannerUtils.PRINTSTRING + filename;
		}

        TextureManager.RequestBannerFrameTexture(filename, AssignFrameTexture);
        // The mask is only needed when a pattern exists; otherwise the pattern slot is cleared and
        // both flags are set so IsLoaded can still complete.
        if(patternIndex >= 0)
        {
            TextureManager.RequestBannerMaskTexture(filename, AssignMaskTexture);
        }
        else
        {
            bannerMask.mainTexture = null;
            bannerMask.material = null;
            maskLoaded = true;
            patternLoaded = true;
        }
    }

    /// <summary>
    /// Handler for the BannerPattern section
    /// </summary>
    /// <param name="data"></param>
    private void PatternDataLoaded(Hashtable data)
    {
        //parse the name of the texture to load
        string filename = "Default";
        if (data != null) {
            filename = (string)data["Filename"];
        }
     
		if(isPrint)
		{
			filename = BannerUtils.PRINTSTRING + filename;
		}

		TextureManager.RequestBannerPatternTexture(filename, AssignPatternTexture);
    }

    /// <summary>
    /// Handler for the BannerColor section
    /// </summary>
    /// <param name="data"></param>
    private void ColorDataLoaded(Hashtable data)
    {
        int r = 255, g = 255, b = 255;
        if (data != null) {
            // Channels arrive as doubles on a 0 to 255 scale; for example Red 128 becomes 128/255,
            // about 0.50.
            r = (int)((double)data["Red"]);
            g = (int)((double)data["Green"]);
            b = (int)((double)data["Blue"]);
        }
        bannerColor = new Color(r / 255f, g / 255f, b / 255f, 1f);
        SetColor(bannerColor);
    }

    /// <summary>
    /// Handler for the SigilData section
    /// </summary>
    /// <param name="data"></param>
    private void SigilDataLoaded(Hashtable data)
    {
        //parse the name of the texture to load
        string filename = "Default";
        if (data != null) {
            filename = (string)data["Filename"];
        }

        // Sigils never get the print prefix, unlike frame and pattern textures.
        TextureManager.RequestBannerSigilTexture(filename, AssignSigilTexture);
    }

    /// <summary>
    /// Callback method for banner frame textures
    /// </summary>
    /// <param name="texture">Loaded Banner Frame Texture</param>
    private void AssignFrameTexture(Texture2D texture)
    {
        bannerFrame.mainTexture = texture;
        bannerFrame.MarkAsChanged();
        frameLoaded = true;
    }

    /// <summary>
    /// Callback method for banner pattern mask textures
    /// </summary>
    /// <param name="texture">Loaded Banner Mask Texture</param>
    private void AssignMaskTexture(Texture2D texture)
    {
        // The material is detached and reassigned so the widget picks up the changed texture on
        // the shared material.
        bannerMask.material = null;
        maskMaterial.SetTexture("_AlphaTex", texture);
        bannerMask.material = maskMaterial;
        bannerMask.MarkAsChanged();
        maskLoaded = true;
    }

    /// <summary>
    /// Callback method for banner pattern textures
    /// </summary>
    /// <param name="texture">Loaded Banner Pattern Texture</param>
    private void AssignPatternTexture(Texture2D texture)
    {
        bannerMask.material = null;
        maskMaterial.SetTexture("_MainTex", texture);
        bannerMask.material = maskMaterial;
        bannerMask.MarkAsChanged();
        patternLoaded = true;
    }

    /// <summary>
    /// Callback method for banner sigil textures
    /// </summary>
    /// <param name="texture">Loaded Banner Sigil Texture</param>
    private void AssignSigilTexture(Texture2D texture)
    {
        bannerSigil.mainTexture = texture;
        bannerSigil.SetDirty();
        sigilLoaded = true;
    }

    public void SetColor(int colorIndex)
    {
        this.colorIndex = colorIndex;
        BannerUtils.GetBannerData(colorIndex, BannerPart.BannerPart_Color, ColorDataLoaded);
    }

    /// <summary>
    /// Only the frame is tinted; setting a colour directly marks the colour part loaded without any
    /// lookup.
    /// </summary>
    public void SetColor(Color color)
    {
        bannerFrame.color = color;
        colorLoaded = true;
    }
}
