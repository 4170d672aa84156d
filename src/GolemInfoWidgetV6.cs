/*
 * Fills a golem summary panel. SetData creates any missing child widgets through their anchors and
 * hands each one the golem, while LateUpdate rewrites the name and class labels every frame.
 * Constructs get a construct portrait and a construct silhouette; other golems get up to three
 * knight portraits, each with its own outline, and a golem silhouette. The status ticker and the
 * passive ability name share the panel, and a SetData flag chooses between them.
 * SetKnightPortraitLayout moves the dodge/armor block aside when more than one knight portrait is
 * shown.
 */
using GolemArcana;
using Localize;
using UnityEngine;

public class GolemInfoWidgetV6 : UIModuleWidget
{

    [SerializeField]
    private UILabel nameLabel;

    [SerializeField]
    private UILabel passiveLabel;

    [SerializeField]
    private UILabel passiveName;

    [SerializeField]
    private UISprite portraitOutline;

    [SerializeField]
    private UISprite portraitOutline2;

    [SerializeField]
    private UISprite portraitOutline3;

    [SerializeField]
    private KnightPortraitWidgetAnchorV7 knightPortraitAnchor;

    [SerializeField]
    private KnightPortraitWidgetAnchorV7 knightPortraitAnchor2;

    [SerializeField]
    private KnightPortraitWidgetAnchorV7 knightPortraitAnchor3;

    [SerializeField]
    private GenericPortraitWidgetAnchorV7 constructPortraitAnchor;

    [SerializeField]
    private UILabel classLabel;

    [SerializeField]
    private GolemHealthBarWidgetAnchorV6 healthAnchor;

    [SerializeField]
    private GolemDodgeArmorWidgetAnchorV6 dodgeArmorAnchor;

    [SerializeField]
    private BannerBasicWidgetAnchorV7 bannerWidgetAnchor;

    [SerializeField]
    private GenericPortraitWidgetAnchorV7 silhouetteAnchor;

    [SerializeField]
    private GameObject detailsSection;

    [SerializeField]
    private UIWidget coreWidget;

    [SerializeField]
    private StatusEffectTickerWidgetAnchorV7 tickerAnchor;

    /// <summary>
    /// Cached by SetData from the golem's runtime type, so the silhouette and class label choices
    /// need no repeated type test.
    /// </summary>
    private bool isConstruct;

    private Golem golem;

    public UIWidget CoreWidget
    {
        get
        {
            return this.coreWidget;
        }
    }

    public Golem Golem
    {
        get
        {
            return this.golem;
        }
    }

    /// <summary>
    /// When false, HandleName blanks the name label instead of writing the golem's name.
    /// </summary>
    private bool displayGolemName = true;

    public GolemInfoWidgetV6()
    {
    }

    /// <summary>
    /// Anchors are created only when they are missing, so calling SetData again for another golem
    /// reuses the existing child widgets and only rebinds their data.
    /// </summary>
    public void SetData(Golem golem, bool showStatusTicker = true, bool displayGolemName = true)
    {
        this.golem = golem;
        this.displayGolemName = displayGolemName;
        this.isConstruct = (golem is Construct);
        if (!this.healthAnchor.ObjectCreated)
        {
            this.healthAnchor.CreateObject();
        }
        this.healthAnchor.Widget.SetData(golem);
        if (!this.dodgeArmorAnchor.ObjectCreated)
        {
            this.dodgeArmorAnchor.CreateObject();
        }
        this.dodgeArmorAnchor.Widget.SetData(golem);
        // All outlines are hidden and every knight portrait is destroyed first, so that whatever
        // is shown afterwards reflects only the current golem; the branches below re-enable just
        // what applies.
        this.portraitOutline.enabled = false;
        this.portraitOutline2.enabled = false;
        this.portraitOutline3.enabled = false;
        if (this.knightPortraitAnchor.ObjectCreated)
        {
            this.knightPortraitAnchor.DestroyCreatedObject();
        }
        if (this.knightPortraitAnchor2.ObjectCreated)
        {
            this.knightPortraitAnchor2.DestroyCreatedObject();
        }
        if (this.knightPortraitAnchor3.ObjectCreated)
        {
            this.knightPortraitAnchor3.DestroyCreatedObject();
        }
        
        // Resets the dodge/armor block to its single-knight position; a second or third knight
        // switches it to the wider layout further down.
        this.SetKnightPortraitLayout(false);
        if (this.isConstruct)
        {
            if (this.knightPortraitAnchor.ObjectCreated)
            {
                this.knightPortraitAnchor.DestroyCreatedObject();
            }
            if (this.knightPortraitAnchor2.ObjectCreated)
            {
                this.knightPortraitAnchor2.DestroyCreatedObject();
            }
            if (this.knightPortraitAnchor3.ObjectCreated)
            {
                this.knightPortraitAnchor3.DestroyCreatedObject();
            }
            if (!this.constructPortraitAnchor.ObjectCreated)
            {
                this.constructPortraitAnchor.CreateObject();
            }
            // A construct's portrait is built from its prefab and uses the first outline only.
            this.constructPortraitAnchor.Widget.SetData(TextureManager.TextureType.ConstructPortrait, golem.Prefab);
            this.portraitOutline.enabled = true;
        }
        else
        {
            if (this.constructPortraitAnchor.ObjectCreated)
            {
                this.constructPortraitAnchor.DestroyCreatedObject();
            }
            if (golem.KnightCount == 0)
            {
                if (this.knightPortraitAnchor.ObjectCreated)
                {
                    this.knightPortraitAnchor.DestroyCreatedObject();
                }
                if (this.knightPortraitAnchor2.ObjectCreated)
                {
                    this.knightPortraitAnchor2.DestroyCreatedObject();
                }
                if (this.knightPortraitAnchor3.ObjectCreated)
                {
                    this.knightPortraitAnchor3.DestroyCreatedObject();
                }
            }
            // Each knight adds one portrait and one outline. For example, KnightCount 2 fills the
            // first two anchors, turns on two outlines and moves the dodge/armor block to x 295,
            // while the third anchor stays destroyed from the reset above.
            if (golem.KnightCount > 0)
            {
                if (!this.knightPortraitAnchor.ObjectCreated)
                {
                    this.knightPortraitAnchor.CreateObject();
                }
                this.knightPortraitAnchor.Widget.SetData(golem.GetKnight(0));
                this.portraitOutline.enabled = true;
            }
            if (golem.KnightCount > 1)
            {
                if (!this.knightPortraitAnchor2.ObjectCreated)
                {
                    this.knightPortraitAnchor2.CreateObject();
                }
                this.knightPortraitAnchor2.Widget.SetData(golem.GetKnight(1));
                this.portraitOutline2.enabled = true;
                this.SetKnightPortraitLayout(true);
            }
            if (golem.KnightCount > 2)
            {
                if (!this.knightPortraitAnchor3.ObjectCreated)
                {
                    this.knightPortraitAnchor3.CreateObject();
                }
                this.knightPortraitAnchor3.Widget.SetData(golem.GetKnight(2));
                this.portraitOutline3.enabled = true;
                this.SetKnightPortraitLayout(true);
            }
        }
        // The silhouette texture type depends on whether the golem is a construct, and the
        // silhouette is tinted with the army color only when the golem has an army.
        if (!this.silhouetteAnchor.ObjectCreated)
        {
            this.silhouetteAnchor.CreateObject();
        }
        if (this.isConstruct)
        {
            this.silhouetteAnchor.Widget.SetData(TextureManager.TextureType.ConstructSilhouette, golem.uiRep.icon);
        }
        else
        {
            this.silhouetteAnchor.Widget.SetData(TextureManager.TextureType.GolemPortrait, golem.uiRep.icon);
        }

        if (golem.Army != null)
        {
            Color armyColor = golem.Army.ArmyColor;
            this.silhouetteAnchor.Widget.SetColor(armyColor);
        }
        // The banner is created and bound only for a golem that belongs to an army.
        if (golem.Army != null)
        {
            if (!this.bannerWidgetAnchor.ObjectCreated)
            {
                this.bannerWidgetAnchor.CreateObject();
            }
            this.bannerWidgetAnchor.Widget.SetData(golem);
        }
        // The ticker is created even when it will be hidden, because the else branch below still
        // reaches its GameObject to deactivate it.
        if (!this.tickerAnchor.ObjectCreated)
        {
            this.tickerAnchor.CreateObject();
        }
        // Showing the ticker hides both passive labels; hiding it shows the passive name instead,
        // provided a valid passive ability exists.
        if (showStatusTicker)
        {
            this.passiveName.enabled = false;
            this.passiveLabel.enabled = false;
            this.tickerAnchor.Widget.gameObject.SetActive(true);
            this.RefreshTickerData();
        }
        else
        {
            this.tickerAnchor.Widget.gameObject.SetActive(false);
            if (golem.passiveAbility != null && golem.passiveAbility.IsValid)
            {
                this.passiveName.enabled = true;
                this.passiveLabel.enabled = true;
                // The lookup key is built from the figure number and ability slot 0, so figure 12
                // gives golem_12_ab0_name; the ability's own name and the figure number are also
                // passed to the lookup, and the result is upper-cased.
                this.passiveName.text = ContentStrings.T(string.Format("golem_{0}_ab{1}_name", golem.FigureNumber, 0), golem.passiveAbility.uiRep.name, golem.FigureNumber).ToUpperInvariant();
            }
            else
            {
                this.passiveName.enabled = false;
                this.passiveLabel.enabled = false;
            }
        }
    }

    /// <summary>
    /// Rebuilds the ticker from scratch: it clears the ticker, sets its width to the core widget's
    /// width with -1 as the second dimension, adds the golem's current effects and refreshes it.
    /// This relies on SetData having created the ticker anchor and bound a golem.
    /// </summary>
    public void RefreshTickerData()
    {
        this.tickerAnchor.Widget.ClearData();
        this.tickerAnchor.Widget.SetDimensions(this.coreWidget.width, -1);
        this.tickerAnchor.Widget.AddCurrentEffectsForParticipant(this.golem, true);
        this.tickerAnchor.Widget.RefreshTicker(1.5f);
    }

    public void SetDetailsVisible()
    {
        this.detailsSection.SetActive(true);
    }

    public void SetDetailsHidden()
    {
        this.detailsSection.SetActive(false);
    }

    /// <summary>
    /// Only the x offset changes, between 295 and 50; y stays at -153 and z is kept from the
    /// current position.
    /// </summary>
    public void SetKnightPortraitLayout(bool multiKnight)
    {
        Vector3 localPosition = this.dodgeArmorAnchor.transform.localPosition;
        if (multiKnight)
        {
            this.dodgeArmorAnchor.transform.localPosition = new Vector3(295f, -153f, localPosition.z);
        }
        else
        {
            this.dodgeArmorAnchor.transform.localPosition = new Vector3(50f, -153f, localPosition.z);
        }
    }

    /// <summary>
    /// Name and class are rewritten every frame rather than once in SetData, so they follow later
    /// changes to the golem's name, class or army.
    /// </summary>
    public override void LateUpdate()
    {
        if (golem == null)
        {
            return;
        }
        this.HandleName();
        this.HandleClass();
    }

    private void HandleName()
    {
        if (displayGolemName)
        {
            string name = golem.NameLocalize.ToUpperInvariant();
            // Any upper-cased name that contains "VALKALI (" is cut down to plain VALKALI,
            // dropping the parenthesized part.
            if (name.Contains("VALKALI ("))
            {
                name = "VALKALI";
            }

            nameLabel.text = name;
        }
        else
        {
            nameLabel.text = string.Empty;
        }
    }

    private void HandleClass()
    {
        if (this.isConstruct)
        {
            // The construct text is the literal CONST and is not passed through Strings.T, unlike
            // the golem class names below.
            this.classLabel.text = "CONST";
        }
        else
        {
            switch (this.golem.golemClass)
            {
                case (GolemClass.GolemClass_Warsprite):
                    this.classLabel.text = Strings.T("WARSPRITE");
                    break;
                case (GolemClass.GolemClass_Ogre):
                    this.classLabel.text = Strings.T("OGRE");
                    break;
                case (GolemClass.GolemClass_Titan):
                    this.classLabel.text = Strings.T("TITAN");
                    break;
                case (GolemClass.GolemClass_Colossus):
                    this.classLabel.text = Strings.T("COLOSSUS");
                    break;
                // Any class other than the four handled ones leaves the label empty.
                default:
                    this.classLabel.text = string.Empty;
                    break;
            }
        }
        // Without an army, the label keeps whatever color it had before.
        if (this.golem.Army != null)
        {
            this.classLabel.color = this.golem.Army.ArmyColor;
        }
    }

    /// <summary>
    /// Forwards a click by calling SendMessage with the name GolemInfoWidgetClicked on
    /// OnClickReceiver; nothing is sent when no receiver is set.
    /// </summary>
    public void OnWidgetClicked()
    {
        if (OnClickReceiver != null)
        {
            OnClickReceiver.SendMessage("GolemInfoWidgetClicked");
        }
    }
}
