/*
 * Shows an army's name, AP, mana and VP, refreshed each LateUpdate after SetData supplies the
 * army; SetData also creates the banner on first use.
 */
using UnityEngine;
using System;
using GolemArcana;

public class PlayerInfoWidgetV6 : UIModuleWidget
{
	[SerializeField] private UILabel playerLabel;

	[SerializeField] private UILabel apLabel;
	[SerializeField] private UILabel manaLabel;

	[SerializeField] private UILabel vpLabel;
	[SerializeField] private BannerWidgetAnchorV7 bannerWidgetAnchor;
	[SerializeField] private GameObject ancientIcon;


	GolemArcana.Army army;

	public void SetData(Army army)
	{
		this.army = army;

		if(!bannerWidgetAnchor.ObjectCreated)
		{
			bannerWidgetAnchor.CreateObject();
		}

		bannerWidgetAnchor.Widget.SetData(army.ArmyMakeup, army.PlayerNumber);
	}

	public override void LateUpdate()
	{
		if(army == null)
		{
			return;
		}

		HandleName();
		HandleAP();
		HandleMana();
		HandleVP();
	}

	void HandleName()
	{
		playerLabel.text = army.Username.ToUpper();
	}

	void HandleAP()
	{
		apLabel.text = army.CurrentAP.ToString();
	}

	/// <summary>
	/// -1 makes the first HandleMana call refresh, since it differs from any non-negative mana.
	/// </summary>
	int lastMana = -1;
	void HandleMana()
	{
		// Mana and the icon update only on change, sparing the ability-cost lookup each frame.
		if(lastMana != army.CurrentMana)
		{
			lastMana = army.CurrentMana;

			manaLabel.text = lastMana.ToString();

			// For example, mana 5 with cheapest cost 4 shows the icon.
			ancientIcon.SetActive(lastMana >= army.CheapestAncientAbilityCost());
		}
	}

	void HandleVP()
	{
		vpLabel.text = army.VictoryPoints.ToString();
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
