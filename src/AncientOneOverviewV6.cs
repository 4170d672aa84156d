/*
 * Overview page for one ancient one: fills the info widget, then fills the ability anchors in
 * order blessing, curse, miracle, skipping missing abilities and destroying widgets on anchors
 * left unused. Clicks on ability widgets go to the callback the carousel sets, which jumps to that
 * ability's page. Becoming visible hides the call-to-action.
 */
using UnityEngine;
using GolemArcana;

public class AncientOneOverviewV6 : UIModule
{
    static string prefabName = "UIPrefabs/AncientOneOverviewV6";

    public static AncientOneOverviewV6 CreateMe()
    {
        return UIModule.GetModuleByType<AncientOneOverviewV6>(prefabName);
    }

    public delegate void AbilityClickedCallback(Ability abilityClicked);

    [SerializeField]
    AncientOneInfoWidgetAnchorV6 infoAnchor;
    [SerializeField]
    AncientOneAbilityWidgetAnchorV6[] abilityAnchors;

    GameRoot gameRoot;
    CallToActionWidget callToActionWidget;

    AbilityClickedCallback abilityClickedCallback;

    public void SetData(AncientOne ancientOne)
    {
        gameRoot = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
        callToActionWidget = gameRoot.GetHudScreenBranch().CallToActionWidget;

        infoAnchor.Widget.SetData(ancientOne);

        // idx counts filled anchors, so abilities pack to the front: with only a curse and a
        // miracle, the curse lands in anchor 0. An ability with no anchor left is skipped.
        int idx = 0;
        AncientOneAbilityWidgetAnchorV6 anchor;
        Ability ability = ancientOne.Blessing;
        if (ability != null && idx < abilityAnchors.Length)
        {
            anchor = abilityAnchors[idx];
            if (!anchor.ObjectCreated)
            {
                anchor.CreateObject();
            }
            anchor.Widget.SetData(ancientOne, ability);
            anchor.Widget.SetClickedCallback(AbilityClicked);
            idx++;
        }

        ability = ancientOne.Curse;
        if (ability != null && idx < abilityAnchors.Length)
        {
            anchor = abilityAnchors[idx];
            if (!anchor.ObjectCreated)
            {
                anchor.CreateObject();
            }
            anchor.Widget.SetData(ancientOne, ability);
            anchor.Widget.SetClickedCallback(AbilityClicked);
            idx++;
        }

        ability = ancientOne.Miracle;
        if (ability != null && idx < abilityAnchors.Length)
        {
            anchor = abilityAnchors[idx];
            if (!anchor.ObjectCreated)
            {
                anchor.CreateObject();
            }
            anchor.Widget.SetData(ancientOne, ability);
            anchor.Widget.SetClickedCallback(AbilityClicked);
            idx++;
        }

        // Destroys widgets left on spare anchors by an earlier SetData with more abilities.
        for (int i = idx; i < abilityAnchors.Length; i++)
        {
            anchor = abilityAnchors[i];
            if (anchor.ObjectCreated)
            {
                anchor.DestroyCreatedObject();
            }
        }
    }

    public void SetAbilityClickedCallback(AbilityClickedCallback abilityClickedCallback)
    {
        this.abilityClickedCallback = abilityClickedCallback;
    }

    /// <summary>
    /// The overview offers no action, so any call-to-action left by another page is hidden.
    /// </summary>
    void Refresh()
    {
        if (this.callToActionWidget != null)
        {
            callToActionWidget.Hide();
        }
    }

    protected override void HandleVisibility()
    {
        bool changingVisibility = SetRepresentationActive(Visible);
        if (changingVisibility)
        {
            if (Visible)
            {
                Refresh();
            }
        }

        if (changingVisibility && representationOn)
        {
            StartCoroutine(HandleVisibilityTriggers());
        }
    }

    /// <summary>
    /// With no callback set, clicks are ignored.
    /// </summary>
    void AbilityClicked(Ability clickedAbility)
    {
        if (abilityClickedCallback != null)
        {
            abilityClickedCallback(clickedAbility);
        }
    }
}
