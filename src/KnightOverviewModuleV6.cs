/*
 * Fills a knight overview: the portrait is set, then the ability slot anchors are filled in order.
 * A valid passive ability takes the first slot, and then each valid ability follows until the
 * slots run out. Slots left over have their created objects destroyed, so a knight with fewer
 * abilities leaves no stale widgets. Becoming visible hides the call-to-action widget.
 */
using UnityEngine;
using GolemArcana;

public class KnightOverviewModuleV6 : UIModule 
{
    [SerializeField] KnightPortraitWidgetAnchorV6 portraitAnchor = null;
    [SerializeField] AbilitySimpleWidgetAnchorV6[] abilityAnchors = null;

    CallToActionWidget callToActionWidget = null;

    static string prefabName = "UIPrefabs/KnightOverviewModuleV6";
    public static KnightOverviewModuleV6  CreateMe()
	{
        KnightOverviewModuleV6  retModule = GetModuleByType<KnightOverviewModuleV6>(prefabName);
        return retModule;
	}

    public void SetData(Knight knight)
    {
        GameRoot gameRoot = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
        callToActionWidget = gameRoot.GetHudScreenBranch().CallToActionWidget;

        portraitAnchor.Widget.SetData(knight, false);

        // index is the next free slot. For example, with four slots, a valid passive and abilities
        // valid, invalid, valid, the slots hold the passive, ability 0 and ability 2, and slot 3
        // is destroyed.
        int index = 0;
        if(knight.passiveAbility != null && knight.passiveAbility.IsValid == true)
        {
            AbilitySimpleWidgetAnchorV6 anchor = abilityAnchors[index];
            if (anchor.ObjectCreated == false)
            {
                anchor.CreateObject();
            }
            anchor.Widget.SetData(knight.passiveAbility, true);
            index++;
        }

        for (int i = 0; i < knight.AbilityCount; i++)
        {
            // Abilities beyond the last slot are dropped.
            if (index >= abilityAnchors.Length)
            {
                break;
            }

            Ability ability = knight.GetAbility(i);
            if (ability.IsValid == false)
            {
                continue;
            }

            AbilitySimpleWidgetAnchorV6 anchor = abilityAnchors[index];
            if (anchor.ObjectCreated == false)
            {
                anchor.CreateObject();
            }
            anchor.Widget.SetData(ability);

            index++;
        }   

        // Continues from the first unused slot, so only the slots not filled above are destroyed.
        for (; index < abilityAnchors.Length; index++)
        {
            abilityAnchors[index].DestroyCreatedObject();
        }
    }

    void Refresh()
    {
        if (callToActionWidget != null)
        {
            callToActionWidget.Hide();
        }
    }

    /// <summary>
    /// Unlike the push and teleport modules there is no flood here. The only work on becoming
    /// visible is hiding the call-to-action widget.
    /// </summary>
    protected override void HandleVisibility()
    {
        bool module_view_changed = SetRepresentationActive(Visible);
        if(module_view_changed && Visible)
        {
            Refresh();
        }
        
        // wait a frame to turn on
        if (module_view_changed && representationOn)
        {
            StartCoroutine(HandleVisibilityTriggers());
        }
    }
}
