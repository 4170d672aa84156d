/*
 * Fills an army overview panel for one ancient one with its upper-cased name and description, a
 * lazily created portrait, and three ability slots for miracle, blessing and curse.
 */
using UnityEngine;

public class AncientOneArmyOverviewWidgetV7 : UIModuleWidget
{
    private const int MIRACLE_INDEX = 0;
    private const int BLESSING_INDEX = 1;
    private const int CURSE_INDEX = 2;
    
    [SerializeField]
    private UIWidget coreWidget;
    public UIWidget CoreWidget { get { return coreWidget; } }
    
    [SerializeField]
    private UILabel header;
    
    [SerializeField]
    private UILabel subHeader;
    
    [SerializeField]
    private UIWidget[] abilityMainWidgets;
    
    [SerializeField]
    private UISprite[] abilityGreenPucks;
    
    [SerializeField]
    private UISprite[] abilityRedPucks;
    
    [SerializeField]
    private UILabel[] abilityCostLabels;
    
    [SerializeField]
    private UISprite silhouette;
    
    [SerializeField]
    private UILabel classLabel;
    
    [SerializeField]
    private AncientOnePortraitWidgetAnchorV7 portraitAnchor;
    
    public void SetData(GolemArcana.AncientOne ancientOne)
    {
        header.text = ancientOne.NameLocalize.ToUpperInvariant();
        subHeader.text = ancientOne.DescriptionLocalize.ToUpperInvariant();

        if (! portraitAnchor.ObjectCreated)
        {
            portraitAnchor.CreateObject();
        }
        portraitAnchor.Widget.SetData(ancientOne);

        // Every slot is first dimmed and blanked, so a slot without an ability keeps a dash; the
        // three arrays must each hold at least three entries.
        for (int i = 0; i <= 2; i++)
        {
            abilityMainWidgets[i].alpha = 0.4f;
            abilityCostLabels[i].text = "-";
            abilityGreenPucks[i].enabled = false;
            abilityRedPucks[i].enabled = false;
        }
        
        for (int i=0; i<ancientOne.AbilityCount; i++)
        {
            GolemArcana.Ability ability = ancientOne.GetAbility(i);
            if (ability.type == GolemArcana.AbilityType.AbilityType_Null) continue;

            int index = 0;
            // Any non-null type other than miracle or blessing goes to the curse slot; a later
            // ability of a type overwrites an earlier one's slot.
            if (ability.type == GolemArcana.AbilityType.AbilityType_Miracle) index = MIRACLE_INDEX;
            else if (ability.type == GolemArcana.AbilityType.AbilityType_Blessing) index = BLESSING_INDEX;
            else index = CURSE_INDEX;
            
            abilityMainWidgets[index].alpha = 1.0f;
            
            if (GolemArcana.AbilityHelper.UseAlternateCost(ability))
            {
                // The alternate cost supplies both the label and the statistic passed with this
                // slot's green and red pucks to EnableBuffDebuffBasedOnStatistc.
                abilityCostLabels[index].text = ability.costAlt.manaCost.Current.ToString();
                var stat = ability.costAlt.manaCost;
                EnableBuffDebuffBasedOnStatistc(stat, abilityGreenPucks[index], abilityRedPucks[index]);
            }
            else
            {
                // The label shows the calculated cost, while the pucks are given the ability's
                // base cost statistic.
                GolemArcana.Cost cost = ability.CalculateCost();
                abilityCostLabels[index].text = cost.manaCost.Current.ToString();
                var stat = ability.cost.manaCost;
                EnableBuffDebuffBasedOnStatistc(stat, abilityGreenPucks[index], abilityRedPucks[index]);
            }
        }
    }
}
