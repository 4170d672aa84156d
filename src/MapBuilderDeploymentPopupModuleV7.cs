/*
 * Edits one deployment zone in the map builder: which armies may deploy there, the zone's name and
 * its preferred facing. SetData must run first. It loads the zone's deploymentData, shows one army
 * checkbox per scenario army, and fills the label map that GetFacing reads. Clicks on the
 * checkboxes only change armyIsActive and the icons. OnClose packs the flags, reads the name and
 * facing back from the widgets, and assigns the data to the zone.
 */
using System.Collections.Generic;
using UnityEngine;
using GolemArcana;

public class MapBuilderDeploymentPopupModuleV7 : MapBuilderPopupModuleV7
{
	private static readonly string prefabName = "UIPrefabs/MapBuilderDeploymentPopupModuleV7";
	
	private GolemArcana.DeploymentLocation deploymentData;
	public GolemArcana.DeploymentLocation DeploymentData { get { return deploymentData; } }

	GolemArcana.DeploymentLocation originalDeploymentData;
	
	[SerializeField]
	UIButton[] armyButtons;
	[SerializeField]
	GameObject[] armySelectedIcons;
	[SerializeField]
	GameObject[] armyUnselectedIcons;
	[SerializeField]
	GameObject[] armyRootObjects;
	/// <summary>
	/// Holds one flag per army slot, for indices 0 to 7. Each serialized army array needs at least
	/// eight entries, because RefreshArmyBoxes and OnClose walk all eight slots.
	/// </summary>
	bool[] armyIsActive = new bool[8];
	[SerializeField]
	UIInput zoneNameInput;
	
	[SerializeField]
	UIPopupList FacingDropdown;
	
	private Dictionary<string, string> directionLocalizationMap = new Dictionary<string, string> ();
	
	int numberOfPlayers = 0;
	
	public static MapBuilderDeploymentPopupModuleV7 CreateMe()
	{
		var deploymentPopupModule = UIModule.GetModuleByType<MapBuilderDeploymentPopupModuleV7> (prefabName);
		return deploymentPopupModule;
	}
	
	public void SetData(MapBuilderZone selectedZone) {
		Hidden = false;
		
		this.selectedZone = selectedZone;
		
		deploymentData = selectedZone.deploymentData;
		originalDeploymentData = deploymentData;
		
		UpdatePopupBounds ();
		
		Scenario scenario = MapBuilderModuleV7.MapBuilder.ActiveScenario;
		numberOfPlayers = scenario.numberOfArmies;
		
		RefreshArmyBoxes ();
			
		// Checked boxes come from the stored bitfield. An index at or above numberOfPlayers is
		// still flagged even though its row stays hidden, so OnClose keeps that index.
		int[] indices = GolemUtils.ConvertFromBitfield (deploymentData.applicableArmyIdx);
		for (int i = 0; i < indices.Length; i++) {
			SetArmyBoxChecked (indices [i], true);
		}
		
		string nameToDisplay = string.Empty;
		if (!string.IsNullOrEmpty(deploymentData.name)) {
			nameToDisplay = deploymentData.name;
		}
		
		zoneNameInput.value = nameToDisplay;
		
		// Facing
		directionLocalizationMap.Clear ();
		// The translated text is the dictionary key, so Add needs the five translations to differ
		// from one another.
		directionLocalizationMap.Add (Localize.Strings.T ("AUTO"), "AUTO");
		directionLocalizationMap.Add (Localize.Strings.T ("NORTH"), "NORTH");
		directionLocalizationMap.Add (Localize.Strings.T ("EAST"), "EAST");
		directionLocalizationMap.Add (Localize.Strings.T ("SOUTH"), "SOUTH");
		directionLocalizationMap.Add (Localize.Strings.T ("WEST"), "WEST");
		
		SetFacingDropdown (deploymentData.preferedFacing);
	}
	
	public void SetPosition(GridPoint position) {
		deploymentData.position = position;
	}
	
	public void RefreshArmyBoxes() {
		// Clears every slot's flag and selected icon, and shows a row only below numberOfPlayers.
		// For example, with 2 armies, rows 0 and 1 show and rows 2 to 7 are hidden.
		for (int i = 7; i >= 0; i--) {
			armyIsActive[i] = false;
			armySelectedIcons[i].SetActive(false);
			armyRootObjects[i].SetActive(i < numberOfPlayers);
		}
	}
	
	public void OnArmyBoxClicked() {
		UIButton buttonSelected = UIButton.current;
		// Only the buttons of visible rows are compared with the NGUI button that fired. A click
		// from any other button changes nothing.
		for (int armyIdx = 0; armyIdx < numberOfPlayers; armyIdx++) {
			if (armyButtons[armyIdx] == buttonSelected) {
				ToggleArmyBox(armyIdx);
				return;
			}
		}
	}
	
	public void ToggleArmyBox (int idx) {
		bool wasChecked = armyIsActive[idx];
		SetArmyBoxChecked(idx, !wasChecked);
	}
	
	public void SetArmyBoxChecked(int idx, bool isChecked) {
		armySelectedIcons[idx].SetActive(isChecked);
		armyIsActive[idx] = isChecked;
	}
	
	void SetFacingDropdown (GameFacing facing)
	{
		switch (facing)
		{
		case GameFacing.GameFacing_None:
			// The dropdown value must equal the exact translated label used as a key, or GetFacing
			// cannot find it. A facing outside these five cases leaves the dropdown unchanged.
			FacingDropdown.value = Localize.Strings.T ("AUTO");
			break;
		case GameFacing.GameFacing_North:
			FacingDropdown.value = Localize.Strings.T ("NORTH");
			break;
		case GameFacing.GameFacing_East:
			FacingDropdown.value = Localize.Strings.T ("EAST");
			break;
		case GameFacing.GameFacing_South:
			FacingDropdown.value = Localize.Strings.T ("SOUTH");
			break;
		case GameFacing.GameFacing_West:
			FacingDropdown.value = Localize.Strings.T ("WEST");
			break;
		}
	}
	
	GameFacing GetFacing ()
	{
		GameFacing facing = GameFacing.GameFacing_None;
		// The indexer throws if the dropdown shows text that SetData did not add. For example, the
		// translated "NORTH" maps to the key "NORTH" and so to GameFacing_North.
		var option = directionLocalizationMap [FacingDropdown.value];
		switch (option)
		{
		case "AUTO":	facing = GameFacing.GameFacing_None;	break;
		case "NORTH":	facing = GameFacing.GameFacing_North;	break;
		case "EAST":	facing = GameFacing.GameFacing_East;	break;
		case "SOUTH":	facing = GameFacing.GameFacing_South;	break;
		case "WEST":	facing = GameFacing.GameFacing_West;	break;
		}
		return facing;
	}
	
	public void OnRemoveClicked() {
		MapBuilderModuleV7.MapBuilder.MapModule.DeleteZone(selectedZone);
	}
	
	public override Vector3 CalculateDisplayPosition(Vector3 clickPoint) {
		this.clickPoint = clickPoint;
		// Records the click point for the base popup and returns the origin whatever the click
		// was.
		return Vector3.zero;
	}
	
	public override void OnClose()
	{
		// Collects the checked slots in ascending order; slots 0 and 2 give [0, 2].
		List <int> newIndices = new List <int>();
		for (int i = 0; i < 8; ++ i)
		{
			if (armyIsActive[i])
			{
				newIndices.Add (i);
			}
		}
		int bitfield = GolemUtils.ConvertToBitfield (newIndices.ToArray());
		
		deploymentData.applicableArmyIdx = bitfield;
		deploymentData.name = zoneNameInput.value;
		deploymentData.preferedFacing = GetFacing();
		
		this.selectedZone.deploymentData = this.deploymentData;
		
		// Recolours the zone only after it holds the new data, and before the base close runs.
		this.selectedZone.RefreshZoneColor();
		base.OnClose();
	}
}
