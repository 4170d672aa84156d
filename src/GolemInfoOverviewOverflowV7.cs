/*
 * Shows only a golem's assets in anchor order: for each knight, its valid passive ability and then
 * its valid abilities, followed by the carried relic's valid abilities. This follows the same
 * order and skipping rules as the assets list in GolemInfoOverviewModuleV6, but fills anchors
 * directly and has no five-entry limit. CreateMe fills the panel at once, and clicks are forwarded
 * through OnAbilityClicked to a callback that can be set later.
 */
using GolemArcana;

public class GolemInfoOverviewOverflowV7 : UIModule
{
    [UnityEngine.SerializeField] private UILabel assetsLabel;
    [UnityEngine.SerializeField] private AbilitySimpleWidgetAnchorV6[] assetAnchors;

    /// <summary>
    /// Uses the main overview module's delegate type, so one handler can serve both panels.
    /// </summary>
    private GolemInfoOverviewModuleV6.AbilityClickedCallback abilityClickedCallback;

    private static string prefab = "UIPrefabs/GolemInfoOverviewOverflowV7";
    public static GolemInfoOverviewOverflowV7 CreateMe(Golem golem)
    {
        GolemInfoOverviewOverflowV7 obj = GetModuleByType<GolemInfoOverviewOverflowV7>(prefab);
        // The data is set before any callback exists; the widgets bind to OnAbilityClicked, so a
        // callback set afterwards still receives clicks.
        obj.SetData(golem);
        
        return obj;
    }

    public void SetAbilityClickedCallback(GolemInfoOverviewModuleV6.AbilityClickedCallback abilityClickedCallback)
    {
        this.abilityClickedCallback = abilityClickedCallback;
    }

    private void SetData(Golem golem)
    {
        assetsLabel.text = Localize.Strings.T("ASSETS");

        // assetCount is the next free anchor. For example, with three anchors and one knight
        // holding a passive and three abilities, the passive and the first two abilities are shown
        // and the last is dropped.
        int assetCount = 0;
        for (int i = 0; i < golem.KnightCount; ++i)
        {
            if (assetCount >= assetAnchors.Length)
            {
                break;
            }
            
            Knight knight = golem.GetKnight(i);
            // The check at the top of the loop guarantees a free anchor here. A null or invalid
            // passive uses none.
            if (knight.passiveAbility != null && knight.passiveAbility.IsValid)
            {
                AbilitySimpleWidgetAnchorV6 anchor = assetAnchors[assetCount];
                if (!anchor.ObjectCreated)
                {
                    anchor.CreateObject();
                }
            
                anchor.Widget.SetData(knight.passiveAbility, false);
                anchor.Widget.SetClickedCallback(OnAbilityClicked);
            
                ++assetCount;
            }

            for (int j = 0; j < knight.AbilityCount; ++j)
            {
                if (assetCount >= assetAnchors.Length)
                {
                    break;
                }
                
                Ability ability = knight.GetAbility(j);
                if (!ability.IsValid)
                {
                    continue;
                }
                
                AbilitySimpleWidgetAnchorV6 anchor = assetAnchors[assetCount];
                if (!anchor.ObjectCreated)
                {
                    anchor.CreateObject();
                }
            
                anchor.Widget.SetData(ability, false);
                anchor.Widget.SetClickedCallback(OnAbilityClicked);

                ++assetCount;
            }
        }

        Relic relic = golem.CarriedRelic;
        // The relic's abilities fill whatever anchors the knights left free.
        if (relic != null)
        {
            for (int i = 0; i < relic.AbilityCount; ++i)
            {
                if (assetCount >= assetAnchors.Length)
                {
                    break;
                }

                Ability ability = relic.GetAbility(i);
                if (!ability.IsValid)
                {
                    continue;
                }
                
                AbilitySimpleWidgetAnchorV6 anchor = assetAnchors[assetCount];
                if (!anchor.ObjectCreated)
                {
                    anchor.CreateObject();
                }
            
                anchor.Widget.SetData(ability, false);
                anchor.Widget.SetClickedCallback(OnAbilityClicked);
                
                ++assetCount;
            }
        }
    }

    private void OnAbilityClicked(Ability ability)
    {
        if (abilityClickedCallback != null)
        {
            abilityClickedCallback(ability);
        }
    }
}
