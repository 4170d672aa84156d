/*
 * Draws a unit banner with a tinted frame and a sigil texture, a unit number, or both shown
 * alternately. Three SetData overloads narrow a golem to its army makeup and then to color and
 * sigil indices. Banner data and textures arrive through callbacks that set the tint, assign the
 * sigil and force a refresh. LateUpdate flips between sigil and number while a non-negative unit
 * number is set.
 */
using System.Collections;
using UnityEngine;
using GolemArcana;

public class BannerBasicWidgetV7 : UIModuleWidget
{
    private static ZENVORIA.Logging.ILog log = ZENVORIA.Logging.Logger.GetLogger("BannerBasicWidgetV7");

    [SerializeField]
    private UISprite bannerFrame;
    
    [SerializeField]
    protected UITexture bannerSigil;
    
    [SerializeField]
    private UILabel bannerNumber;
    
    private int unitNumber;
    private bool forceRefresh;
    private Color bannerColor = Color.white;
    private bool displayNumberOnly;
    
    private int colorIndex = -1;
    private int sigilIndex = -1;

    public override void LateUpdate()
    {
        // Flashing stops for negative unit numbers, which show only the sigil, and when
        // number-only display is requested.
        if (!base.enabled || unitNumber < 0 || displayNumberOnly) return;

        // Simple sigil flashing logic - every 300 frames or so...
        if (forceRefresh || Time.frameCount % 150 == 0)
        {
            // ToggleSigil runs on every 150th frame and hides the sigil on multiples of 300, so
            // frame 300 shows the number and frame 450 the sigil; a forced refresh on other frames
            // shows the sigil.
            ToggleSigil();
        }

        forceRefresh = false;
        base.LateUpdate();
    }

    public void SetData(GolemArcana.Golem golem)
    {
        if (golem == null)
        {
            // A null golem is only logged; the widget keeps its previous state.
            log.Error("BannerBasicWidget Expects a valid golem!");
        }
		else
		{
            // Constructs always show number 0.
            int flagNumber = golem is Construct ? 0 : golem.FlagNumber;
			SetData(golem.Army.ArmyMakeup, flagNumber, golem.Army.PlayerNumber);
		}
    }
    
    public void SetData(GolemArcana.ArmyMakeup makeup,int flagNumber = 0, int playerNumber = -1)
    {
        // Without stored banner data all indices are -1, so color and sigil fall back below;
        // entries 2 and 3 hold the color and sigil indices.
        int[] bannerData = new int[6] { -1, -1, -1, -1, -1, -1 };

        if (makeup.bannerData != null)
        {
            bannerData = makeup.bannerData;
        }

        SetData(bannerData[2], bannerData[3], flagNumber, makeup.declaredFaction, playerNumber);
    }

    public void SetData(int colorIndex, int sigilIndex, int unitNumber, GolemArcana.Faction armyFaction, int playerNumber)
    {
        this.colorIndex = colorIndex;
        this.sigilIndex = sigilIndex;
        this.unitNumber = unitNumber;

        // Sigil precedence: an explicit index, then the faction's sigil shifted by
        // FACTION_INDEX_OFFSET; with neither, the sigil texture stays as it was.
        if(this.sigilIndex >= 0)
            BannerUtils.GetBannerData(sigilIndex, BannerPart.BannerPart_Sigil, SigilDataLoaded);
        else if (armyFaction != Faction.Faction_None)
        {
            int factionSigilIndex = (int)armyFaction + BannerUtils.FACTION_INDEX_OFFSET;
            this.sigilIndex = factionSigilIndex;
            BannerUtils.GetBannerData(factionSigilIndex, BannerPart.BannerPart_Sigil, SigilDataLoaded);
        }

        // Color precedence: stored banner color loaded asynchronously, then the player's color,
        // then white.
        if (this.colorIndex >= 0)
            BannerUtils.GetBannerData(colorIndex, BannerPart.BannerPart_Color, ColorDataLoaded);
        else if (playerNumber >= 0)
        {
            Color color = GolemUtils.playerColors[playerNumber];
            SetColor(color);
        }
        else
            SetColor(Color.white);

        SetUnitNumber(unitNumber);
    }
    private void ColorDataLoaded(Hashtable data)
    {
        int red = 255, green = 255, blue = 255;

        if (data != null)
        {
            // The values are boxed doubles and must be unboxed as double before the int cast; each
            // is divided by 255, and missing data gives white.
            red = (int)(double)data["Red"];
            green = (int)(double)data["Green"];
            blue = (int)(double)data["Blue"];
        }

        bannerColor = new Color(red / 255.0f, green / 255.0f, blue / 255.0f, 1.0f);

        SetColor(bannerColor);
    }

    private void SigilDataLoaded(Hashtable data)
    {
        string filename = "Default";

        if (data != null)
        {
            filename = (string)data["Filename"];
        }

        // The prefix selects the thumbnail variant, also for the Default fallback.
        filename = BannerUtils.THUMBSTRING + filename;

        TextureManager.RequestBannerSigilTexture(filename, AssignSigilTexture);
    }

    private void AssignSigilTexture(Texture2D texture)
    {
        bannerSigil.mainTexture = texture;
        bannerSigil.SetDirty();

        // Lets the next LateUpdate toggle at once instead of waiting for the 150-frame tick.
        forceRefresh = true;
    }

    public void SetColor(int colorIndex)
    {
        this.colorIndex = colorIndex;
        BannerUtils.GetBannerData(colorIndex, BannerPart.BannerPart_Color, ColorDataLoaded);
    }

    public void SetColor(Color color)
    {
        bannerFrame.color = color;
        forceRefresh = true;
    }

    public void SetUnitNumber(int num)
    {
        unitNumber = num;

        if (num >= 0)
        {
            bannerNumber.enabled = true;
            bannerNumber.text = num.ToString();
            bannerSigil.enabled = false;
        }
        else
        {
            bannerNumber.enabled = false;
            bannerSigil.enabled = true;
        }
    }

    private void ToggleSigil()
    {
        bool turnOnSigil = (Time.frameCount % 300) != 0;

        bannerSigil.enabled = turnOnSigil;
        bannerNumber.enabled = !turnOnSigil;
    }

    public void SetDisplayNumberOnly( bool enabled )
    {
        displayNumberOnly = enabled;
    }
}
