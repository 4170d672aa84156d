/*
 * Displays a knight ability's name, cost, range and area icon. It re-reads the ability on every
 * LateUpdate, so values from CalculateCost and the range statistic stay current. SetData only
 * stores the ability, and nothing is drawn until it is set.
 */
using UnityEngine;

public class KnightAbilityWidgetV6 : UIModuleWidget
{
	/// <summary>
	/// Sprite names that are swapped into the range and area icons.
	/// </summary>
	private const string RANGE_TYPE_SELF  = "self_icon";
	private const string RANGE_TYPE_MELEE = "icon_melee";
	private const string AOE_TYPE_RANGED   = "icon_Range";
	private const string AOE_TYPE_AOE      = "iconRangeAOE";
	
	
	[SerializeField] GameObject hpBG;
	[SerializeField] GameObject apBG;
	[SerializeField] GameObject manaBG;
	
	[SerializeField] UILabel nameLabel;
	[SerializeField] UILabel costLabel;
	
	
	
	[SerializeField] UILabel rangeLabel;
	[SerializeField] UISprite aoeType;
	[SerializeField] UISprite rangeType;

	[SerializeField] UISprite apBuff;
	[SerializeField] UISprite apDebuff;
	
	[SerializeField] UISprite rangeBuff;
	[SerializeField] UISprite rangeDebuff;
	
	
	
	
	private GolemArcana.Ability ability;
	
	
	public void SetData(GolemArcana.Ability ability)
	{
		this.ability = ability;
	}

	/// <summary>
	/// Refresh runs before the base LateUpdate on each frame.
	/// </summary>
	public override void LateUpdate ()
	{
		Refresh();
		
		base.LateUpdate ();
	}
	
	void Refresh()
	{
		if (ability == null)
		{
			return;
		}
		
		nameLabel.text = ability.NameLocalize.ToUpperInvariant();
		
		// The cost is picked in this order: AP if positive, then HP, then mana, and a zero AP cost
		// is shown as "0". Only a negative AP with no positive cost reaches the error branch.
		// Example: AP 0 and HP 3 shows the HP background with "3".
		StatisticSimple<int> cost;
		GolemArcana.Cost costObj = ability.CalculateCost(0);
		if (costObj.apCost.Current > 0)
		{
			cost = costObj.apCost;
			apBG.SetActive(true);
			hpBG.SetActive(false);
			manaBG.SetActive(false);
		}
		else if (costObj.hpCost.Current > 0)
		{
			cost = costObj.hpCost;
			apBG.SetActive(false);
			hpBG.SetActive(true);
			manaBG.SetActive(false);
		}
		else if (costObj.manaCost.Current > 0)
		{
			cost = costObj.manaCost;
			apBG.SetActive(false);
			hpBG.SetActive(false);
			manaBG.SetActive(true);
		}
		else if (costObj.apCost.Current == 0)
		{
			cost = costObj.apCost;
			apBG.SetActive(true);
			hpBG.SetActive(false);
			manaBG.SetActive(false);
		}
		else
		{
			log.Error("KnightAbilityWidgetV6 could not find a valid cost to display");
			return;
		}
		
		costLabel.text = cost.Current.ToString();
		
		EnableBuffDebuffBasedOnStatistc(cost, apDebuff, apBuff);
		
		GolemArcana.Statistic<int> range = ability.range;
		EnableBuffDebuffBasedOnStatistc(range, rangeBuff, rangeDebuff);
		
		// Both range displays are hidden first, then at most one is turned back on. Self-targeted
		// abilities show the self icon, the ranged keyword shows the range number, and melee shows
		// the melee icon. Any other keyword leaves both hidden.
		if (rangeType.enabled || rangeLabel.enabled)
		{
			rangeType.enabled = rangeLabel.enabled = false;
		}
		if (ability.targetType == GolemArcana.TargetType.TargetType_Self)
		{
			rangeType.spriteName = RANGE_TYPE_SELF;
			if (!rangeType.enabled)
			{
				rangeType.enabled = true;
			}
		}
		else if (ability.abilityKeyword.Current == GolemArcana.AbilityKeyword.AbilityKeyword_Ranged)
		{
			rangeLabel.text = range.Current.ToString();
			if (rangeLabel)
			{
				rangeLabel.enabled = true;
			}

		}
		else if (ability.abilityKeyword.Current == GolemArcana.AbilityKeyword.AbilityKeyword_Melee)
		{
			rangeType.spriteName = RANGE_TYPE_MELEE;
			if (!rangeType.enabled)
			{
				rangeType.enabled = true;
			}
		}
		
		
		// Updating AoE type icon
		if (ability.IsAOE)  // AoE attack
		{
			aoeType.spriteName = AOE_TYPE_AOE;
		}
		else                // Ranged attack
		{
			aoeType.spriteName = AOE_TYPE_RANGED;
		}
		
	}
}
