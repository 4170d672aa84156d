/*
 * Renders one section of a scenario details panel: title, description, divider, one player's army
 * makeup, or map requirements, chosen by State. SetData hides every section and then shows the one
 * for the state. OffsetY gives the vertical step of the visible section, so a caller can stack
 * several instances. SetData clears the sign-out callback, so SetSignOutCallback must be called
 * after it.
 */
using UnityEngine;
using GolemArcana;

public class SelectScenarioScenarioDataWidgetV7 : MonoBehaviour
{
	public delegate void SignOutClickedCallback();
	
	
	/// <summary>
	/// NONE, or any state without a case, leaves every section hidden.
	/// </summary>
	public enum State
	{
		NONE,
		TITLE,
		DESCRIPTION,
		DIVIDER,
		MAKEUP,
		REQUIREMENTS,
	}
	
	
	[SerializeField] GameObject titleSection;
	[SerializeField] UILabel t_nameLabel;

	[SerializeField] GameObject descriptionSection;
	[SerializeField] UISprite d_background;
	[SerializeField] UILabel d_descriptionLabel;
	
	[SerializeField] GameObject dividerSection;
	
	[SerializeField] GameObject makeupSection;
	[SerializeField] UISprite m_background;
	[SerializeField] UILabel m_headerLabel;
	[SerializeField] UILabel m_descriptionLabel;
	
	[SerializeField] GameObject requirementsSection;
	[SerializeField] UISprite r_background;
	[SerializeField] UILabel r_headerLabel;
	[SerializeField] UILabel r_requirementsLabel;
	
	[SerializeField] GameObject signOutButton;

	private Scenario scenario;
	private State state;
	private SignOutClickedCallback signOutCallback;
	
	/// <summary>
	/// The first active section wins: title -120, divider -32, and the others the negated
	/// background height minus 10. The backgrounds are updated and their colliders resized before
	/// reading the height. Example: a 200-high description background gives -210, and no active
	/// section gives 0.
	/// </summary>
	public int OffsetY
	{
		get
		{
			if (titleSection.activeSelf)
			{
				return -120;
			}
			else if (descriptionSection.activeSelf)
			{
				d_background.Update();
				d_background.ResizeCollider();
				return -d_background.height - 10;
			}
			else if (dividerSection.activeSelf)
			{
				return -32;
			}
			else if (makeupSection.activeSelf)
			{
				m_background.Update();
				m_background.ResizeCollider();
				return -m_background.height - 10;
			}
			else if (requirementsSection.activeSelf)
			{
				r_background.Update();
				r_background.ResizeCollider();
				return -r_background.height - 10;
			}
			
			return 0;
		}
	}
	
	public void SetData(Scenario scenario, State state, int i = -1)
	{
		this.scenario = scenario;
		this.state = state;
		// The callback is cleared here, so the sign-out button stays hidden until
		// SetSignOutCallback provides one.
		signOutCallback = null;
		
		if (signOutButton != null)
		{
			signOutButton.SetActive(signOutCallback != null);
		}
		
		
		// Everything is hidden first so a reused instance shows only the new section.
		titleSection.SetActive(false);
		descriptionSection.SetActive(false);
		dividerSection.SetActive(false);
		makeupSection.SetActive(false);
		requirementsSection.SetActive(false);
		
		// A null scenario leaves all sections hidden, so OffsetY returns 0.
		if (scenario == null)
		{
			return;
		}
		
		switch (state)
		{
		case State.TITLE:
			OnTitle();
			break;
		
		case State.DESCRIPTION:
			OnDescription();
			break;
		
		case State.DIVIDER:
			OnDivider();
			break;
		
		case State.MAKEUP:
			// i is the army index, used only by the makeup section and defaulting to -1.
			OnMakeup(i);
			break;
		
		case State.REQUIREMENTS:
			OnRequirements();
			break;
			
		default:
			break;
		}
	}
	
	public void SetSignOutCallback(SignOutClickedCallback signOutCallback)
	{
		this.signOutCallback = signOutCallback;
		
		if (signOutButton != null)
		{
			signOutButton.SetActive(signOutCallback != null);
		}
	}
	
	public void OnTitle()
	{
		titleSection.SetActive(true);
		t_nameLabel.text = Localize.Strings.T(scenario.ScenarioName);
	}
	
	public void OnDescription()
	{
		descriptionSection.SetActive(true);
		d_descriptionLabel.text = Localize.Strings.T(scenario.uiRep.description);
		d_descriptionLabel.Update();
	}
	
	public void OnDivider()
	{
		dividerSection.SetActive(true);
	}
	
	public void OnMakeup(int i)
	{
		makeupSection.SetActive(true);
		ArmyMakeupRule armyMakeup = scenario.GetArmyMakeupRule(i);
		
		// Players are numbered from 1, so i = 0 gives "PLAYER 1".
		m_headerLabel.text = Localize.Strings.T("PLAYER {0}", (i+1));
		
		string m_desc = string.Empty;
		
		// Each rule becomes a "- text" line. Null descriptions give empty text, and the last
		// newline is trimmed.
		if (armyMakeup.descriptions != null)
		{
			for (int onRule = 0; onRule < armyMakeup.descriptions.Length; onRule++)
			{
				m_desc += string.Format("- {0}\n", Localize.Strings.T(armyMakeup.descriptions[onRule]));
			}
		}
		m_desc = m_desc.TrimEnd('\n');
		
		m_descriptionLabel.text = m_desc;
		m_descriptionLabel.Update();
	}
	
	public void OnRequirements()
	{
		requirementsSection.SetActive(true);
		r_headerLabel.text = Localize.Strings.T("MAP REQUIREMENTS");
		
		System.Collections.Generic.List<string> mapTilesNumbers = new System.Collections.Generic.List<string>();
		for (int j = 0; j < scenario.requiredMapTiles.Length; j++)
		{
			// Names are split on '-' and '_', and only three-part names are kept. They are shown
			// as the third part, a dash, and the uppercased second part: "x-ab_07" becomes
			// "07-AB". The results are then sorted as strings.
			string[] tileName = scenario.requiredMapTiles[j].tileName.Split('-', '_');
			
			if (tileName.Length == 3)
			{
				mapTilesNumbers.Add(string.Format("{0}-{1}", tileName[2], tileName[1].ToUpper()));
			}
		}
		mapTilesNumbers.Sort();
		
		string tiles_desc = string.Empty;
		
		for (int i = 0; i < mapTilesNumbers.Count; i++)
		{
			tiles_desc += string.Format("{0}, ", mapTilesNumbers[i]);
		}
		
		// The trailing ", " left by the loop is trimmed away.
		tiles_desc = tiles_desc.TrimEnd(new char[] { ',', ' ' });
		

		string golems_desc = string.Empty;
		string knights_desc = string.Empty;
		string relics_desc = string.Empty;
		string ancientOnes_desc = string.Empty;
		
		// Names are collected for each army index below numberOfArmies that has a prebuilt army.
		// Each name is looked up with keys such as golem_{id}_name.
		for (int onArmy = 0; onArmy < scenario.numberOfArmies; onArmy++)
		{
			if (scenario.prebuiltArmies.ContainsKey(onArmy))
			{
				ArmyMakeup armyMakeup = scenario.prebuiltArmies[onArmy];
				
				for (int i = 0; i < armyMakeup.selectedGolems.Length; i++)
				{
					GolemSelection golemSelection = armyMakeup.selectedGolems[i];
					
					golems_desc += string.Format("{0}, ", Localize.ContentStrings.T(string.Format("golem_{0}_name", golemSelection.golemId), golemSelection.golemId, golemSelection.golemId));
					
					if (golemSelection.assignedKnights != null)
					{
						for (int k = 0; k < golemSelection.assignedKnights.Length; k++)
						{
							knights_desc += string.Format("{0}, ", Localize.ContentStrings.T(string.Format("knight_{0}_name", golemSelection.assignedKnights[k]), golemSelection.assignedKnights[k], golemSelection.assignedKnights[k]));
						}
					}
					
					if (golemSelection.assignedRelic != null)
					{
						relics_desc += string.Format("{0}, ", Localize.ContentStrings.T(string.Format("relic_{0}_name", golemSelection.assignedRelic), golemSelection.assignedRelic, golemSelection.assignedRelic));
					}
				}
				
				for (int i = 0; i < armyMakeup.selectedAncientOnes.Length; i++)
				{
					ancientOnes_desc += string.Format("{0}, ", Localize.ContentStrings.T(string.Format("ancient_{0}_name", armyMakeup.selectedAncientOnes[i]), armyMakeup.selectedAncientOnes[i], armyMakeup.selectedAncientOnes[i]));
				}
			}
		}
		
		golems_desc = golems_desc.TrimEnd(new char[] { ',', ' ' });
		knights_desc = knights_desc.TrimEnd(new char[] { ',', ' ' });
		relics_desc = relics_desc.TrimEnd(new char[] { ',', ' ' });
		ancientOnes_desc = ancientOnes_desc.TrimEnd(new char[] { ',', ' ' });
		
		string r_desc = string.Empty;
		// Only the tiles line is added, so an empty tile list leaves the label blank.
		if (!string.IsNullOrEmpty(tiles_desc))
		{
			tiles_desc = Localize.Strings.T("Tiles: {0}", tiles_desc);
				r_desc += tiles_desc + "\n\n";
		}
		
		r_desc = r_desc.TrimEnd('\n');
		
		r_requirementsLabel.text = r_desc;
		r_requirementsLabel.Update();
	}
	
	public void SignOutClicked()
	{
		// With no callback set, the click is ignored.
		if (signOutCallback != null)
		{
			signOutCallback();
		}
	}
}
