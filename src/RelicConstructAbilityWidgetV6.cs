/*
 * Shows a relic construct ability's name and cost on each LateUpdate once SetData has supplied
 * both the relic and the ability. If either is null the widget is left unchanged.
 */
using UnityEngine;
using GolemArcana;

public class RelicConstructAbilityWidgetV6 : UIModuleWidget
{
	[SerializeField] UILabel nameLabel;

	[SerializeField] GameObject apPuck;
	[SerializeField] GameObject manaPuck;
	[SerializeField] GameObject hpPuck;
	[SerializeField] UILabel costValueLabel;
	
	
	private Relic relic;
	private Ability ability;
	
	
	public void SetData(Relic relic, Ability ability)
	{
		this.relic = relic;
		this.ability = ability;
	}

	public override void LateUpdate ()
	{
		base.LateUpdate ();
		
		if (relic == null || ability == null)
		{
			return;
		}
		
		HandleName();
		
		HandleCost();
	}
	
	void HandleName()
	{
		nameLabel.text = ability.NameLocalize.ToUpperInvariant();
	}
	
	void HandleCost()
	{
		Cost cost = ability.CalculateCost(0);
		// AP is shown when it is positive or when all three costs are zero. Otherwise HP is shown
		// if positive, then mana. If nothing matches, for example a negative AP with no positive
		// cost, the pucks and label keep their previous state.
		if (cost.apCost.Current > 0 || (cost.apCost.Current == 0 && cost.manaCost.Current == 0 && cost.hpCost.Current == 0))  // apCost is the default cost
		{
			apPuck.SetActive(true);
			manaPuck.SetActive(false);
			hpPuck.SetActive(false);
			costValueLabel.text = cost.apCost.Current.ToString();
		}
		else if (cost.hpCost.Current > 0)
		{
			apPuck.SetActive(false);
			manaPuck.SetActive(false);
			hpPuck.SetActive(true);
			costValueLabel.text = cost.hpCost.Current.ToString();
		}
		else if (cost.manaCost.Current > 0)
		{
			apPuck.SetActive(false);
			manaPuck.SetActive(true);
			hpPuck.SetActive(false);
			costValueLabel.text = cost.manaCost.Current.ToString();
		}
	}
}
