/*
 * Edits a map-builder capture zone in a popup. SetData takes the zone's capture data, shows one
 * army box per army in the active scenario, up to 8, and checks each box named by a rule with that
 * rule's VP. Clicking a box toggles it and resets its VP field to "1" or "--". OnClose rebuilds
 * the rule array from the checked boxes and VP fields, stores the zone name, writes the data back
 * to the zone and refreshes its color.
 */
using System;
using UnityEngine;
using GolemArcana;

public class MapBuilderCapturePopupModuleV7 : MapBuilderPopupModuleV7
{
	static readonly string prefabName = "UIPrefabs/MapBuilderCapturePopupModuleV7";
	
	CaptureZone					captureData;
	CaptureZone					originalCaptureData;
	/// <summary>
	/// Eight fixed slots; every serialized per-army array is indexed 0 through 7, so each needs at
	/// least eight elements.
	/// </summary>
	bool[]						armyIsActive = new bool[8];
	int							numberOfPlayers;
	
	//unity assignable vars
	[SerializeField]
	UIButton[]					armyButtons;
	[SerializeField]
	UIInput[]					armyVPInputs;
	[SerializeField]
	GameObject[]				armySelectedIcons;
	[SerializeField]
	GameObject[]				armyUnselectedIcons;
	[SerializeField]
	GameObject[]				armyRootObjects;
	[SerializeField]
	UIInput						zoneNameInput;
	
	//properties
	public CaptureZone CaptureData
	{
		get { return captureData; }
	}
	
	//statics
	public static MapBuilderCapturePopupModuleV7 CreateMe()
	{
		var ret = UIModule.GetModuleByType<MapBuilderCapturePopupModuleV7>(prefabName);
		return ret;
	}
	
	public void SetData(MapBuilderZone selectedZone)
	{
		Hidden = false;
		this.selectedZone = selectedZone;
		captureData = selectedZone.captureData;
		originalCaptureData = captureData;
		
		UpdatePopupBounds();
		
		Scenario scenario = MapBuilderModuleV7.MapBuilder.ActiveScenario;
		numberOfPlayers = scenario.numberOfArmies;
		
		// Every box is cleared first, so only armies named by a rule end up checked.
		RefreshArmyBoxes();
		
		for(int i=0; i<captureData.captureData.Length; i++)
		{
			CaptureRule rule = captureData.captureData[i];
			
			// Checking a box sets its VP to "1", which the next line replaces with the rule's own
			// VP.
			SetArmyBoxChecked(rule.applicableArmyIdx, true);
			armyVPInputs[rule.applicableArmyIdx].value = rule.generalVP.ToString();
		}
		
		string zoneName = string.Empty;
		
		if(string.IsNullOrEmpty(captureData.name) == false)
		{
			zoneName = captureData.name;
		}
		
		zoneNameInput.value = zoneName;
	}
	
	public void SetPosition(GridPoint position)
	{
		captureData.position = position;
	}
	
	public void RefreshArmyBoxes()
	{
		// All eight slots reset, but only the first numberOfPlayers stay visible; with 3 armies,
		// slots 0 to 2 show.
		for(int i=7; i>=0; i--)
		{
			armyIsActive[i] = false;
			armySelectedIcons[i].SetActive(false);
			armyRootObjects[i].SetActive((i < numberOfPlayers));
			armyVPInputs[i].value = "--";
		}
	}	
	
	public void OnArmyBoxClicked()
	{
		UIButton clicker = UIButton.current;
		
		// Only the buttons of visible armies are compared with the clicked button.
		for(int i=0; i<numberOfPlayers; i++)
		{
			if(armyButtons[i] == clicker)
			{
				ToggleArmyBox(i);
				return;
			}
		}
	}
	
	public void ToggleArmyBox(int idx)
	{
		bool picked = armyIsActive[idx];
		SetArmyBoxChecked(idx, !picked);
	}
	
	public void SetArmyBoxChecked(int idx, bool isChecked)
	{
		armySelectedIcons[idx].SetActive(isChecked);
		armyIsActive[idx] = isChecked;
		
		if(isChecked)
		{
			armyVPInputs[idx].value = "1";
		}
		else
		{
			armyVPInputs[idx].value = "--";
		}
	}
	
	public void OnRemoveClicked()
	{
		MapBuilderModuleV7.MapBuilder.MapModule.DeleteZone(selectedZone);
	}
	
	public override Vector3 CalculateDisplayPosition(Vector3 clickPoint)
	{
		this.clickPoint = clickPoint;
		// The click point is stored and the popup is always placed at the origin.
		return Vector3.zero;
	}
	
	public override void OnClose ()
	{
		// Checked boxes are counted first so the rule array gets its exact size.
		int numberOfRules = 0;
		
		for(int i=0; i<8; i++)
		{
			if(armyIsActive[i])
			{
				numberOfRules++;
			}
		}
		
		captureData.captureData = new CaptureRule[numberOfRules];
		int idx = 0;
		
		for(int i=0; i<8; i++)
		{
			if(armyIsActive[i])
			{
				CaptureRule rule;
				rule = new CaptureRule();
				rule.applicableArmyIdx = i;
				// An empty VP field becomes "0", and the clamp below raises it to 1; a field of
				// "5" gives 5 VP.
				if(string.IsNullOrEmpty(armyVPInputs[i].value))
				{
					armyVPInputs[i].value = "0";
				}
				rule.generalVP = Convert.ToInt32(armyVPInputs[i].value);
				if(rule.generalVP < 1) rule.generalVP = 1;
				
				captureData.captureData[idx] = rule;
				idx++;
			}
		}
		
		// The name is taken from the input even when empty, replacing any earlier name.
		captureData.name = zoneNameInput.value;
		selectedZone.captureData = captureData;
		selectedZone.RefreshZoneColor();
		
		base.OnClose();
	}
}
