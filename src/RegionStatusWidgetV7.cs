/*
 * Shows one row describing something tied to a region or actor: a status effect, a prefix/suffix
 * action from an ability, or a region feature (mana well, relic, construct or capture zone). Each
 * SetData overload stores its own source, clears the other sources, sets statusType and prepares
 * the optional owner banner and player name. LateUpdate then redraws the icon and the value text
 * from statusType every frame while any source is set. The banner anchor creates its object lazily
 * on first use; after that the banner is only shown or hidden. The ability is derived from the
 * effect's Source or the action's source and drives both the icon choice and the text for those
 * two kinds.
 */
using UnityEngine;
using GolemArcana;
using Localize;

/// <summary>
/// Widget for holding effects that are tied to a mecha/region
/// </summary>
public class RegionStatusWidgetV7 : UIModuleWidget 
{
    /// <summary>
    /// Chooses which icon and value handler runs. StatusEffect and PrefixSuffixAction share the
    /// same handlers. StatusEffectDescriptionWidgetV7 also uses this type to pick its description
    /// text.
    /// </summary>
    public enum RegionStatusType
    {
        RegionStatusType_StatusEffect,
        RegionStatusType_PrefixSuffixAction,
        RegionStatusType_ManaWell,
        RegionStatusType_Relic,
        RegionStatusType_Construct,
        RegionStatusType_Capture
    }

    [SerializeField]
    private GameObject blessingIcon;

    [SerializeField]
    private GameObject curseIcon;

    [SerializeField]
    private GameObject golemIcon;

    [SerializeField]
    private GameObject manaWellIcon;

    [SerializeField]
    private GameObject relicIcon;

    [SerializeField]
    private GameObject constructIcon;

    [SerializeField]
    private GameObject captureIcon;

    [SerializeField]
    private GameObject knightIcon;

    [SerializeField]
    private GameObject bloodKnightIcon;

    /// <summary>
    /// SetAllIconsOff disables every entry before a single icon is enabled. An icon left out of
    /// this array would stay lit when the row switches to a different type.
    /// </summary>
    [SerializeField]
    private GameObject[] allIcons;

    private RegionStatusType statusType;

    [SerializeField]
    private UILabel valueLabel;

    [SerializeField]
    private BannerBasicWidgetAnchorV7 bannerWidgetAnchor = null;

    [SerializeField]
    private UILabel playerNameLabel;

    /// <summary>
    /// Exactly one of prefSuf, effect and region is set by the latest SetData, and LateUpdate does
    /// nothing while all three are null. The ability is only set by the effect and action
    /// overloads, and the icon and value handlers for those two kinds read it.
    /// </summary>
    private AbstractActor.PrefixSuffixAction prefSuf;
    private StatusEffect effect;
    private Region region;
    private Ability ability;

    //--------------------------------------------------------
    //		Public Methods
    //--------------------------------------------------------

    public void SetData(Region region, RegionStatusType statusType)
    {
        // The other sources are cleared so that dispatch depends only on statusType and stale
        // effect or action data cannot be read.
        this.region = region;
        this.statusType = statusType;
        this.effect = null;
        this.ability = null;
        this.prefSuf = null;
        // The name is cleared first, so only the branches that show a banner put an owner name
        // back.
        this.playerNameLabel.text = string.Empty;

        if (statusType == RegionStatusType.RegionStatusType_Construct)
        {
            // This branch dereferences the construct immediately, so the region must have an
            // active construct here. HandleValueConstruct re-reads it every frame and tolerates
            // null.
            Construct construct = region.ActiveConstruct;

            if (!this.bannerWidgetAnchor.ObjectCreated)
            {
                this.bannerWidgetAnchor.CreateObject();
            }

            this.bannerWidgetAnchor.Widget.gameObject.SetActive(true);
            this.bannerWidgetAnchor.Widget.SetData(construct);
            // The owner name is looked up in ServerManager.playerData by the construct's army
            // playerId.
            this.playerNameLabel.text = ServerManager.playerData[construct.Army.playerId].name;
        }
        else if (statusType == RegionStatusType.RegionStatusType_ManaWell || statusType == RegionStatusType.RegionStatusType_Capture)
        {
            // A Relic status takes neither this branch nor the construct branch. It leaves the
            // banner in whatever state an earlier call left it.
            if (!this.bannerWidgetAnchor.ObjectCreated)
            {
                this.bannerWidgetAnchor.CreateObject();
            }

            // Construct mode reactivates the banner itself, so hiding it here does not carry
            // over to a later construct SetData.
            this.bannerWidgetAnchor.Widget.gameObject.SetActive(false);
        }
    }

    public void SetData(StatusEffect effect)
    {
        this.effect = effect;
        // The icon and value handlers read the ability every frame, so the effect's Source must be
        // non-null.
        this.ability = effect.Source;
        this.statusType = RegionStatusType.RegionStatusType_StatusEffect;
        this.region = null;
        this.prefSuf = null;
        this.playerNameLabel.text = string.Empty;

        // The banner depends on the creator type. An AncientOne gets its army makeup and player
        // number, a Golem is shown directly, and a Knight is shown through its Golem. Any other
        // creator hides the banner and leaves the player name empty.
        if (effect.Creator is AncientOne)
        {
            if (!this.bannerWidgetAnchor.ObjectCreated)
            {
                this.bannerWidgetAnchor.CreateObject();
            }

            this.bannerWidgetAnchor.Widget.gameObject.SetActive(true);
            this.bannerWidgetAnchor.Widget.SetData(effect.Creator.Army.ArmyMakeup, 0, effect.Creator.Army.PlayerNumber);
            this.playerNameLabel.text = ServerManager.playerData[effect.Creator.Army.playerId].name;
        }
        else if (effect.Creator is Golem)
        {
            if (!this.bannerWidgetAnchor.ObjectCreated)
            {
                this.bannerWidgetAnchor.CreateObject();
            }

            this.bannerWidgetAnchor.Widget.gameObject.SetActive(true);
            this.bannerWidgetAnchor.Widget.SetData(effect.Creator as Golem);
            this.playerNameLabel.text = ServerManager.playerData[effect.Creator.Army.playerId].name;
        }
        else if (effect.Creator is Knight)
        {
            if (!this.bannerWidgetAnchor.ObjectCreated)
            {
                this.bannerWidgetAnchor.CreateObject();
            }

            this.bannerWidgetAnchor.Widget.gameObject.SetActive(true);
            this.bannerWidgetAnchor.Widget.SetData((effect.Creator as Knight).Golem);
            this.playerNameLabel.text = ServerManager.playerData[effect.Creator.Army.playerId].name;
        }
        else
        {
            if (!this.bannerWidgetAnchor.ObjectCreated)
            {
                this.bannerWidgetAnchor.CreateObject();
            }

            this.bannerWidgetAnchor.Widget.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// This overload uses the same banner branching as the effect overload, keyed on the ability
    /// owner instead of the effect creator.
    /// </summary>
    public void SetData(AbstractActor.PrefixSuffixAction prefSuf)
    {
        this.effect = null;
        this.region = null;
        this.prefSuf = prefSuf;
        // The ability comes from the action's source, so prefSuf.source must be non-null before
        // Owner is read below.
        this.ability = prefSuf.source;
        this.statusType = RegionStatusType.RegionStatusType_PrefixSuffixAction;
        this.playerNameLabel.text = string.Empty;

        if (ability.Owner is AncientOne)
        {
            if (!this.bannerWidgetAnchor.ObjectCreated)
            {
                this.bannerWidgetAnchor.CreateObject();
            }

            this.bannerWidgetAnchor.Widget.gameObject.SetActive(true);
            this.bannerWidgetAnchor.Widget.SetData(ability.Owner.Army.ArmyMakeup, 0, ability.Owner.Army.PlayerNumber);
            this.playerNameLabel.text = ServerManager.playerData[ability.Owner.Army.playerId].name;
        }
        else if (ability.Owner is Golem)
        {
            if (!this.bannerWidgetAnchor.ObjectCreated)
            {
                this.bannerWidgetAnchor.CreateObject();
            }

            this.bannerWidgetAnchor.Widget.gameObject.SetActive(true);
            this.bannerWidgetAnchor.Widget.SetData(ability.Owner as Golem);
            this.playerNameLabel.text = ServerManager.playerData[ability.Owner.Army.playerId].name;
        }
        else if (ability.Owner is Knight)
        {
            if (!this.bannerWidgetAnchor.ObjectCreated)
            {
                this.bannerWidgetAnchor.CreateObject();
            }

            this.bannerWidgetAnchor.Widget.gameObject.SetActive(true);
            this.bannerWidgetAnchor.Widget.SetData((ability.Owner as Knight).Golem);
            this.playerNameLabel.text = ServerManager.playerData[ability.Owner.Army.playerId].name;
        }
        else
        {
            if (!this.bannerWidgetAnchor.ObjectCreated)
            {
                this.bannerWidgetAnchor.CreateObject();
            }

            this.bannerWidgetAnchor.Widget.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The banner object is created if needed so that Widget can be hidden. The stored sources are
    /// kept, so the icon and text still update every frame.
    /// </summary>
    public void HideBanner()
    {
        if (!this.bannerWidgetAnchor.ObjectCreated)
        {
            this.bannerWidgetAnchor.CreateObject();
        }

        this.bannerWidgetAnchor.Widget.gameObject.SetActive(false);
        this.playerNameLabel.text = string.Empty;
    }

	//--------------------------------------------------------
	//		MonoBehaviour methods
	//--------------------------------------------------------

	// Update is called once per frame
    public override void LateUpdate() 
    {
        // No source has been given yet, and every handler would dereference one, so the frame is
        // skipped.
        if (effect == null && region == null && prefSuf == null)
        {
            return;
        }

        HandleIcon();
        HandleValue();
    }

    //--------------------------------------------------------
    //		Private Methods - Icon
    //--------------------------------------------------------

    private void SetAllIconsOff()
    {
        for (int i = 0; i < this.allIcons.Length; ++i)
        {
            this.allIcons[i].SetActive(false);
        }
    }

    private void HandleIcon()
    {
        // There is no default case; an unmapped type leaves the icons as they were.
        switch (this.statusType)
        {
            case RegionStatusType.RegionStatusType_StatusEffect:
            case RegionStatusType.RegionStatusType_PrefixSuffixAction:
                HandleIconStatusEffect();
                break;
            case RegionStatusType.RegionStatusType_ManaWell:
                HandleIconManaWell();
                break;
            case RegionStatusType.RegionStatusType_Relic:
                HandleIconRelic();
                break;
            case RegionStatusType.RegionStatusType_Construct:
                HandleIconConstruct();
                break;
            case RegionStatusType.RegionStatusType_Capture:
                HandleIconCapture();
                break;
        }
    }

    private void HandleIconStatusEffect()
    {
        this.SetAllIconsOff();

        // Blessings and curses have their own icons. Any other ability type picks the knight icon
        // when the owner's ParticipantType is Knight, and the golem icon otherwise.
        switch (this.ability.type)
        {
            case AbilityType.AbilityType_Blessing:
                this.blessingIcon.SetActive(true);
                break;
            case AbilityType.AbilityType_Curse:
                this.curseIcon.SetActive(true);
                break;
            default:
            {
                if (this.ability.Owner.ParticipantType == ParticipantType.ParticipantType_Knight)
                {
                    this.knightIcon.SetActive(true);
                }
                else
                {
                    this.golemIcon.SetActive(true);
                }
            }
            break;
        }
    }

    private void HandleIconManaWell()
    {
        this.SetAllIconsOff();
        this.manaWellIcon.SetActive(true);
    }

    private void HandleIconRelic()
    {
        this.SetAllIconsOff();
        this.relicIcon.SetActive(true);
    }

    private void HandleIconConstruct()
    {
        this.SetAllIconsOff();
        this.constructIcon.SetActive(true);
    }

    private void HandleIconCapture()
    {
        this.SetAllIconsOff();
        this.captureIcon.SetActive(true);
    }
    
    //--------------------------------------------------------
    //		Private Methods - Value
    //--------------------------------------------------------

    private void HandleValue()
    {
        switch (this.statusType)
        {
            case RegionStatusType.RegionStatusType_StatusEffect:
            case RegionStatusType.RegionStatusType_PrefixSuffixAction:
                HandleValueStatusEffect();
                break;
            case RegionStatusType.RegionStatusType_ManaWell:
                HandleValueManaWell();
                break;
            case RegionStatusType.RegionStatusType_Relic:
                HandleValueRelic();
                break;
            case RegionStatusType.RegionStatusType_Construct:
                HandleValueConstruct();
                break;
            case RegionStatusType.RegionStatusType_Capture:
                HandleValueCapture();
                break;
        }
    }

    private void HandleValueStatusEffect()
    {
        // Invariant-culture upper-casing makes the result independent of the current culture.
        valueLabel.text = this.ability.StatModSourceNameLocalize.ToUpperInvariant();
    }

    private void HandleValueManaWell()
    {
        valueLabel.text = Strings.T("Mana Well").ToUpperInvariant();
    }

    private void HandleValueRelic()
    {
        // Only counts above one take the plural wording. For example, 2 gives "2 INACTIVE RELICS",
        // while 1 and 0 both use the singular form.
        string relic = (region.inactiveRelics.Count > 1) ? Strings.T("Inactive Relics") : Strings.T("Inactive Relic");
        valueLabel.text = string.Format("{0} {1}", region.inactiveRelics.Count, relic).ToUpperInvariant();
    }

    private void HandleValueConstruct()
    {
        Construct construct = region.ActiveConstruct;

        // With no active construct the label keeps its previous text.
        if (construct != null)
        {
            // The key is built from the parent relic's and the construct's figure numbers; relic
            // 3, construct 2 gives "relic_3_2_name". The construct's uiRep name and figure number
            // are passed along with the key.
            string constructKey = string.Format("relic_{0}_{1}_name", construct.ParentRelic.FigureNumber, construct.FigureNumber);
            string constructName = Localize.ContentStrings.T(constructKey, construct.uiRep.name, construct.FigureNumber);
            valueLabel.text = Localize.Strings.T("Construct: {0}", constructName).ToUpperInvariant();
        }
    }

    private void HandleValueCapture()
    {
        valueLabel.text = Strings.T("Capture Zone").ToUpperInvariant();
    }
}
