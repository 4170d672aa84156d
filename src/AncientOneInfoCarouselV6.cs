/*
 * Full-screen carousel over one army's ancient ones: for each, an overview page followed by one
 * page per present blessing, curse and miracle, each registered under a string bookmark. Bookmarks
 * tie pages to an ancient one's index in army.GetAncientOnes() and to an ability slot (0 blessing,
 * 1 curse, 2 miracle), so navigation depends on that list keeping the order SetData built from.
 * CreateMe runs Init before returning because SetData and Reset use the cached focus camera.
 * HandleMessage passes every message to four handlers for control-card codes, object selection,
 * finished abilities and swipes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GolemArcana;

public class AncientOneInfoCarouselV6 : UIModule
{
    static string prefabName = "UIPrefabs/AncientOneInfoCarouselV6";

    public static AncientOneInfoCarouselV6 CreateMe()
    {
        AncientOneInfoCarouselV6 result = UIModule.GetModuleByType<AncientOneInfoCarouselV6>(prefabName);
        result.Init();
        return result;
    }

    [SerializeField]
    UISprite flagBG;
    [SerializeField]
    UISprite flagIcon;
    /// <summary>
    /// Shown with a cost text by OnAbilityClicked and hidden again by ability pages after use.
    /// </summary>
    [SerializeField] UILabel manaCostLabel;

    UIInfoCarousel infoCarousel;
    GameRoot gameRoot;

    FocusCameraManagerV5 focusCamera;

    Army army;

    /// <summary>
    /// For example i = 2 gives "overview2".
    /// </summary>
    string OverviewBookmark(int i)
    {
        return "overview" + i;
    }

    /// <summary>
    /// For example (1, 2) gives "overview1_Ability2", the miracle page of the second ancient one.
    /// </summary>
    string AncientOneAbilityBookmark(int i, int a)
    {
        return OverviewBookmark(i) + "_Ability" + a;
    }

    void Init()
    {
        this.isFullscreen = true;
        gameRoot = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
        focusCamera = gameRoot.FocusCameraManager;
    }

    public void SetData(Army army)
    {
        // Reset pools the previous pages and builds a fresh carousel, so repeated calls don't
        // stack pages.
        Reset();

        this.army = army;

        this.focusCamera.IsOffset(this, true);
        this.focusCamera.SetPointOfInterestToFullBoard(this);

        this.flagBG.color = army.ArmyColor;

        List<AncientOne> ancientOnes = army.GetAncientOnes();
        for (int i = 0; i < ancientOnes.Count; i++)
        {
            AncientOne ao = ancientOnes[i];
            AncientOneOverviewV6 module = AncientOneOverviewV6.CreateMe();
            infoCarousel.AddUIModule(module, OverviewBookmark(i));
            module.SetData(ao);
            module.SetAbilityClickedCallback(OnAbilityClicked);

            // Slot numbers stay fixed even when an ability is missing; an ancient one with only a
            // curse gets a page bookmarked "overview0_Ability1" and none for slots 0 or 2.
            Ability ability = ao.Blessing;
            if (ability != null)
            {
                AncientOneAbilityModuleV6 abilityModule = AncientOneAbilityModuleV6.CreateMe();
                infoCarousel.AddUIModule(abilityModule, AncientOneAbilityBookmark(i, 0));
                abilityModule.SetData(ao, ability, this);
            }

            ability = ao.Curse;
            if (ability != null)
            {
                AncientOneAbilityModuleV6 abilityModule = AncientOneAbilityModuleV6.CreateMe();
                infoCarousel.AddUIModule(abilityModule, AncientOneAbilityBookmark(i, 1));
                abilityModule.SetData(ao, ability, this);
            }

            ability = ao.Miracle;
            if (ability != null)
            {
                AncientOneAbilityModuleV6 abilityModule = AncientOneAbilityModuleV6.CreateMe();
                infoCarousel.AddUIModule(abilityModule, AncientOneAbilityBookmark(i, 2));
                abilityModule.SetData(ao, ability, this);
            }
        }
    }

    /// <summary>
    /// Finds the owning ancient one by comparing the clicked ability by reference against each
    /// slot, jumps to that page and writes its mana cost, using the alternate "move" cost when
    /// AbilityHelper says so. The label is enabled on every loop pass, whether or not that ancient
    /// one matched.
    /// </summary>
    void OnAbilityClicked(Ability clickedAbility)
    {
        List<AncientOne> ancientOnes = army.GetAncientOnes();
        for (int i = 0; i < ancientOnes.Count; i++)
        {
            AncientOne ao = ancientOnes[i];
            if (clickedAbility == ao.Blessing)
            {
                infoCarousel.JumpToBookmark(AncientOneAbilityBookmark(i, 0));
                if (AbilityHelper.UseAlternateCost(clickedAbility))
                {
                    manaCostLabel.text = clickedAbility.costAlt.manaCost.Current.ToString() + " mana to move blessing";
                }
                else
                {
                    manaCostLabel.text = clickedAbility.cost.manaCost.Current.ToString() + " mana to cast blessing";
                }
            }
            else if (clickedAbility == ao.Curse)
            {
                infoCarousel.JumpToBookmark(AncientOneAbilityBookmark(i, 1));
                if (AbilityHelper.UseAlternateCost(clickedAbility))
                {
                    manaCostLabel.text = clickedAbility.costAlt.manaCost.Current.ToString() + " mana to move curse";
                }
                else
                {
                    manaCostLabel.text = clickedAbility.cost.manaCost.Current.ToString() + " mana to cast curse";
                }
            }
            else if (clickedAbility == ao.Miracle)
            {
                infoCarousel.JumpToBookmark(AncientOneAbilityBookmark(i, 2));
                if (AbilityHelper.UseAlternateCost(clickedAbility))
                {
                    manaCostLabel.text = clickedAbility.costAlt.manaCost.Current.ToString() + " mana to move miracle";
                }
                else
                {
                    manaCostLabel.text = clickedAbility.cost.manaCost.Current.ToString() + " mana to cast miracle";
                }
            }
            this.manaCostLabel.enabled = true;
        }
    }

    public void Reset()
    {
        PoolChildren();

        this.focusCamera.ClearPointsOfInterest(this);
        infoCarousel = UIInfoCarousel.CreateMe(false);
        AddChild(infoCarousel);
    }

    public void HideManaCostLabel()
    {
        manaCostLabel.enabled = false;
    }

    protected virtual void HandleObjectSelectMessage(UIMessage message)
    {
        ObjectSelectMessage oidMessage = message as ObjectSelectMessage;
        if (oidMessage == null)
        {
            return;
        }
        // Any ObjectSelectMessage pools the whole carousel; ability pages deploy one when a
        // friendly golem is tapped.
        Pool();
    }

    protected virtual void HandleSwipeMessage(UIMessage message)
    {
        UIGestureMessage gestureMessage = message as UIGestureMessage;
        if (gestureMessage == null)
        {
            return;
        }
        if (gestureMessage.IsSwipe)
        {
            // A leftward swipe (negative x) moves forward. A swipe with zero horizontal delta
            // moves nowhere but is still consumed.
            if (gestureMessage.Delta.x < 0)
            {
                infoCarousel.Forward();
            } 
            else if (gestureMessage.Delta.x > 0)
            {
                infoCarousel.Backward();
            }
            gestureMessage.Consumed = true;
        }
    }

    protected virtual void HandleOIDCodeMessage(UIMessage message)
    {
        ControlCardMessage codeMessage = message as ControlCardMessage;
        if (codeMessage == null)
        {
            return;
        }
        if (codeMessage.AORight)
        {
            NextAncientOne();
            message.Consumed = true;
        }
        else if (codeMessage.AOLeft)
        {
            PreviousAncientOne();
            message.Consumed = true;
        }
        else if (codeMessage.AncientOne)
        {
            // Index 0 is the first page added, overview0, when the army has any ancient ones.
            this.infoCarousel.JumpToIndex(0);

            SoundManager.PlaySound(SoundConstants.SFX_ANCIENT_ONE_SCREEN_OPEN_2);
            message.Consumed = true;
        }
    }

    /// <summary>
    /// Matches with Contains so an ability page counts as its ancient one, e.g.
    /// "overview1_Ability0" matches "overview1". Wraps past the end: with three ancient ones, from
    /// index 2 it goes to overview0.
    /// </summary>
    protected void NextAncientOne()
    {
        string currentBookmark = infoCarousel.GetCurrentBookmark();
        List<AncientOne> ancientOnes = army.GetAncientOnes();
        for (int i = 0; i < ancientOnes.Count; i++)
        {
            string bookmark = OverviewBookmark(i);
            if (currentBookmark.Contains(bookmark))
            {
                int newIdx = i + 1;
                if (newIdx >= ancientOnes.Count)
                {
                    newIdx = 0;
                }
                infoCarousel.JumpToBookmark(OverviewBookmark(newIdx));
                SoundManager.PlaySound(SoundConstants.SFX_STYLUS_SWIPE_00);
                return;
            }
        }
    }

    /// <summary>
    /// Wraps from the first ancient one to the last, e.g. index 0 of three goes to overview2.
    /// </summary>
    protected void PreviousAncientOne()
    {
        string currentBookmark = infoCarousel.GetCurrentBookmark();
        List<AncientOne> ancientOnes = army.GetAncientOnes();
        for (int i = 0; i < ancientOnes.Count; i++)
        {
            string bookmark = OverviewBookmark(i);
            if (currentBookmark.Contains(bookmark))
            {
                int newIdx = i - 1;
                if (newIdx < 0)
                {
                    newIdx = ancientOnes.Count - 1;
                }
                infoCarousel.JumpToBookmark(OverviewBookmark(newIdx));
                SoundManager.PlaySound(SoundConstants.SFX_STYLUS_SWIPE_00);
                return;
            }
        }
    }

    /// <summary>
    /// After an ability finishes, the carousel returns to the overview of the ancient one that used
    /// it.
    /// </summary>
    protected virtual void HandleAbilityDoneMessage(UIMessage message)
    {
        AbilityDoneMessage dm = message as AbilityDoneMessage;
        if (dm == null)
        {
            return;
        }

        List<AncientOne> ancientOnes = army.GetAncientOnes();
        for (int i = 0; i < ancientOnes.Count; i++)
        {
            AncientOne ao = ancientOnes[i];
            if (dm.TargetInfo.ActiveAncientOne == ao)
            {
                infoCarousel.JumpToBookmark(OverviewBookmark(i));
            }
        }
    }

    /// <summary>
    /// Every handler runs even if an earlier one consumed the message.
    /// </summary>
    public override void HandleMessage(UIMessage coreMessage)
    {
        HandleOIDCodeMessage(coreMessage);
        HandleObjectSelectMessage(coreMessage);
        HandleAbilityDoneMessage(coreMessage);
        HandleSwipeMessage(coreMessage);

        base.HandleMessage(coreMessage);
    }
    protected override void OnPooled()
    {
        if (focusCamera != null)
        {
            focusCamera.UnregisterModule(this);
        }

        base.OnPooled();
    }
}
