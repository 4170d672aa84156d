/*
 * Drives one golem card in the army deployment list. SetData links the card to the owning
 * deployment module and its scroll view and fills name, class, knights and relic. It also fills
 * the health, dodge/armor, banner, knight-portrait and silhouette sub-widgets, and sets up a
 * banner-number picker sized by the banner clip. LateUpdate re-reads the golem's deployment state
 * every frame to show the deployed label and fade the card. Clicks and chosen numbers are reported
 * to the module, and SetUsedBannerNumbers takes the numbers already taken and disables those
 * buttons.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

public class GolemDeploymentWidgetV6 : UIModuleWidget
{
    [SerializeField] private UILabel nameLabel;
    [SerializeField] private GolemSilhouetteWidgetAnchorV7 silhouette;
    [SerializeField] private UILabel classLabel;
    [SerializeField] private GolemHealthBarWidgetAnchorV6 healthAnchor;
    [SerializeField] private GolemDodgeArmorWidgetAnchorV6 dodgeArmorAnchor;
    [SerializeField] private BannerBasicWidgetAnchorV7 bannerWidgetAnchor;
    [SerializeField] private KnightPortraitWidgetAnchorV7 knightPortraitAnchor;
    [SerializeField] private UIDragScrollView dragScrollView;
    [SerializeField] private GameObject deployedLabel;
    [SerializeField] private UISprite selectedFrame;
    [SerializeField] private UIWidget fadeWidget;
    [SerializeField] private GameObject knightObject;
    [SerializeField] private UILabel knightLabel;
    [SerializeField] private GameObject relicObject;
    [SerializeField] private UILabel relicLabel;


    [SerializeField] GameObject bannerNumberSelector;

    [SerializeField] GameObject bannerNumberPopup;
    [SerializeField] BannerNumberButton[] bannerNumberButtons;
    private BannerClip bannerClip;

    [SerializeField] GameObject background25;
    [SerializeField] GameObject background10;

    /// <summary>
    /// Kept out of Unity serialization, so the golem reference exists only at runtime, set by
    /// SetData.
    /// </summary>
    [System.NonSerialized]
    private GolemArcana.Golem golem;
    private ArmyDeploymentModuleV6 armyDeploymentModule;
    /// <summary>
    /// One-based banner number of this golem; it keeps that number's button enabled in
    /// SetUsedBannerNumbers.
    /// </summary>
    private int selectedBannerNumber;

    /// <summary>
    /// Holds the last list given to SetUsedBannerNumbers; the list reference itself is stored.
    /// </summary>
    private List<int> usedBannerNumbers = new List<int>();

    public GolemArcana.Golem Golem
    {
        get { return this.golem; }
    }

    public void SetData(
        ArmyDeploymentModuleV6 armyDeploymentModule,
        GolemArcana.Golem golem,
        BannerClip bannerClip)
    {
        this.armyDeploymentModule = armyDeploymentModule;
        // Routing drags to the module's scroll view lets a drag that starts on the card scroll the
        // list.
        this.dragScrollView.scrollView = armyDeploymentModule.scrollView;

        this.golem = golem;

        // show banner number selector.
        this.selectedBannerNumber = golem.FlagNumber;
        // SelectBannerNumber indexes the buttons with number - 1, so FlagNumber must lie between 1
        // and the button count; flag 3, for example, highlights button index 2.
        SelectBannerNumber(this.golem.FlagNumber);

        // big clip banner number button
        this.bannerClip = bannerClip;
        // A clip of NONE hides the whole picker.
        if (bannerClip == BannerClip.NONE)
        {
            this.bannerNumberSelector.SetActive(false);
        }
        else
        {
            this.bannerNumberSelector.SetActive(true);

            // Circle and square clips use the larger background and every button. Any other clip
            // uses the smaller background and buttons 0–9, which are numbers 1–10.
            if (bannerClip == BannerClip.CIRCLE || bannerClip == BannerClip.SQUARE)
            {
                this.background25.SetActive(true);
                this.background10.SetActive(false);
                for (int i = 0; i < bannerNumberButtons.Length; ++i)
                    this.bannerNumberButtons[i].gameObject.SetActive(true);
            }
            else
            {
                this.background25.SetActive(false);
                this.background10.SetActive(true);
                for (int i = 0; i < bannerNumberButtons.Length; ++i)
                {
                    if (i < 10)
                        this.bannerNumberButtons[i].gameObject.SetActive(true);
                    else
                        this.bannerNumberButtons[i].gameObject.SetActive(false);
                }
            }
        }

        // Setup the state if the deployed label is visible
        this.SetDeployedStatus(this.golem.MyDeploymentState == GolemArcana.DeploymentState.DeploymentState_Deployed);
        // Cards always start without the selection frame; only SetSelectedStatus turns it on.
        this.SetSelectedStatus(false);

        // Each sub-widget is created on first use and refilled on later calls.
        if (!this.healthAnchor.ObjectCreated)
            this.healthAnchor.CreateObject();

        this.healthAnchor.Widget.SetData(this.golem);

        if (!this.dodgeArmorAnchor.ObjectCreated)
            this.dodgeArmorAnchor.CreateObject();

        this.dodgeArmorAnchor.Widget.SetData(this.golem);

        if (!this.bannerWidgetAnchor.ObjectCreated)
            this.bannerWidgetAnchor.CreateObject();

        // This tells the banner to not show the clip and sigil (because we handle those here on deployment page)
        this.bannerWidgetAnchor.Widget.SetDisplayNumberOnly(true);
        this.bannerWidgetAnchor.Widget.SetData(this.golem);

        // The portrait shows only the first knight; with no knights, the portrait anchor is left
        // as it is.
        if (golem.KnightCount > 0)
        {
            if (!this.knightPortraitAnchor.ObjectCreated)
                this.knightPortraitAnchor.CreateObject();

            this.knightPortraitAnchor.Widget.SetData(this.golem.GetKnight(0));
        }

        if (!this.silhouette.ObjectCreated)
            this.silhouette.CreateObject();

        this.silhouette.Widget.SetData(this.golem);

        this.HandleName();
        this.HandleClass();
        this.HandleKnights();
        this.HandleRelics();
    }

    public void SetDeployedStatus(bool isDeployed)
    {
        this.deployedLabel.SetActive(isDeployed);
        // Deployed cards fade to 40% alpha; others stay fully opaque.
        this.SetHighightState(isDeployed);
    }

    public void SetSelectedStatus(Boolean isSelected)
    {
        this.selectedFrame.gameObject.SetActive(isSelected);
    }

    private void SetHighightState(Boolean isDeployed)
    {
        this.fadeWidget.alpha = isDeployed ? 0.4f : 1.0f;
    }

    public override void LateUpdate()
    {
        if (this.golem == null)
            return;

        // Re-read every frame, so the card follows deployment changes made elsewhere without a new
        // SetData.
        this.SetDeployedStatus(this.golem.MyDeploymentState == GolemArcana.DeploymentState.DeploymentState_Deployed);
    }

    private void HandleName()
    {
        // The name is upper-cased before the check, so the match below is made against the
        // upper-case form.
        string name = golem.NameLocalize.ToUpperInvariant();

        // special case for Valkali duplicate names. We don't need to include them on UI.
        if (name.Contains("VALKALI ("))
            name = "VALKALI";

        this.nameLabel.text = name;
    }

    private void HandleClass()
    {
        // Unknown classes get an empty label rather than a leftover value.
        switch (this.golem.golemClass)
        {
            case GolemArcana.GolemClass.GolemClass_Warsprite:
                this.classLabel.text = Localize.Strings.T("WARSPRITE");
                break;
            case GolemArcana.GolemClass.GolemClass_Ogre:
                this.classLabel.text = Localize.Strings.T("OGRE");
                break;
            case GolemArcana.GolemClass.GolemClass_Titan:
                this.classLabel.text = Localize.Strings.T("TITAN");
                break;
            case GolemArcana.GolemClass.GolemClass_Colossus:
                this.classLabel.text = Localize.Strings.T("COLOSSUS");
                break;
            default:
                this.classLabel.text = string.Empty;
                break;
        }
    }

    private void HandleKnights()
    {
        System.Text.StringBuilder names = new System.Text.StringBuilder();
        // Null knights are skipped, and a separator is added after every index but the last,
        // giving text such as "A, B".
        for (Int32 i = 0; i < this.golem.KnightCount; ++i)
        {
            GolemArcana.Knight knight = this.golem.GetKnight(i);
            if (knight != null)
            {
                names.Append(knight.NameLocalize);
                if (i < this.Golem.KnightCount - 1)
                    names.Append(", ");
            }
        }

        this.knightLabel.text = names.ToString();
    }

    private void HandleRelics()
    {
        if (this.golem.IsCarryingRelic)
        {
            this.relicObject.SetActive(true);
            this.relicLabel.text = this.golem.CarriedRelic.NameLocalize;
        }
        else
        {
            this.relicObject.SetActive(false);
        }
    }

    public void HandleClick()
    {
        // Selection is handled by the module, which receives the golem rather than this widget.
        this.armyDeploymentModule.SelectGolem(this.golem);
    }

    public void HandleMoreInfo()
    {
        // The details popup is attached to the game root before SetData fills it.
        GolemDeploymentDetailsPopup popup = GolemDeploymentDetailsPopup.CreateMe();
        GetGameRootHelper.GetGameRoot(LazySingletonBehavior<UIManager>.Instance.Root).AddChild(popup);
        popup.SetData(this.golem);
    }

    public void ShowBannerNumberPopup()
    {
        this.armyDeploymentModule.HideBannerNumberPopups(this);

        // order matters here: call handleClick() again so golem is selected before generating list of banner numbers to poplulate UI widget.
        this.HandleClick();
        // This toggles, so a second press on the same card closes the popup; the highlight is
        // refreshed each time.
        this.bannerNumberPopup.SetActive(!this.bannerNumberPopup.activeSelf);
        SelectBannerNumber(this.golem.FlagNumber);
    }

    public void HideBannerNumberPopup()
    {
        this.bannerNumberPopup.SetActive(false);
    }

    private void SelectBannerNumber(int number)
    {
        // Every highlight is cleared first, so exactly one button, at index number - 1, ends up
        // highlighted.
        for (int i = 0; i < this.bannerNumberButtons.Length; ++i)
        {
            this.bannerNumberButtons[i].SetHighlight(false);
        }
        this.bannerNumberButtons[number - 1].SetHighlight(true);
    }

    public void SetUsedBannerNumbers(List<int> numbers)
    {
        this.usedBannerNumbers = numbers;

        // list disabled banner numbers in the popup (based on what's already been used by other banners) - we don't
        // allow duplicates in battle royale.
        for (int i = 0; i < this.bannerNumberButtons.Length; ++i)
        {
            // The flag is set when the number is in use, and a set flag makes the button
            // unselectable. With selectedBannerNumber 2 and used numbers [2, 5], index 1 stays
            // selectable and index 4 is disabled.
            bool selectable = false;
            
            // The golem's own number stays enabled even though it appears in the used list. This
            // relies on selectedBannerNumber, which SetData and SetFlagNumber keep current.
            if (i != (this.selectedBannerNumber - 1)) // always allow current banner number to remain selectable.
            { 
                foreach (int number in usedBannerNumbers)
                {
                    if (i == (number - 1))
                    {
                        selectable = true;
                        break;
                    }
                }
            }
            
            if (selectable)
            {
                this.bannerNumberButtons[i].SetSelectable(false);
            }
            else
            {
                this.bannerNumberButtons[i].SetSelectable(true);
            }
        }
    }

    public void SetFlagNumber(int number)
    {
        // The golem and the cached number change first. Then the highlight and the banner widget
        // show them, the module recomputes the used numbers, and the popup closes.
        this.golem.FlagNumber = number;
        this.selectedBannerNumber = number;
        SelectBannerNumber(number);
        this.bannerWidgetAnchor.Widget.SetData(golem);
        this.armyDeploymentModule.UpdateUsedBannerNumbers();
        HideBannerNumberPopup();
    }

}
