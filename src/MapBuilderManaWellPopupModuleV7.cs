/*
 * Edits one mana well zone. SetData loads the zone's manaRule into the label, checkbox and name
 * field. SetLargeSideMana and SetDegrades change the rule and the widgets together. OnClose
 * rebuilds the rule from the widgets, fixes its state flags, and assigns it to the zone.
 */
using UnityEngine;

public class MapBuilderManaWellPopupModuleV7 : MapBuilderPopupModuleV7
{
	private static readonly string prefabName = "UIPrefabs/MapBuilderManaWellPopupModuleV7";
	
	private GolemArcana.ManaDistributionRule manaRule;
	public GolemArcana.ManaDistributionRule ManaRule {	get { return manaRule; } }

	GolemArcana.ManaDistributionRule originalManaRule;
	
	[SerializeField]
	UILabel largeManaLabel;
	[SerializeField]
	UISprite checkboxUnchecked;
	[SerializeField]
	UISprite checkboxChecked;
	[SerializeField]
	UIInput zoneNameInput;
	
	public static MapBuilderManaWellPopupModuleV7 CreateMe()
	{
		var popupModule = UIModule.GetModuleByType<MapBuilderManaWellPopupModuleV7>(prefabName);
		return popupModule;
	}
	
	public void SetData(MapBuilderZone selectedZone) {
		Hidden = false;
		
		this.selectedZone = selectedZone;
		
		manaRule = selectedZone.manaRule;
		originalManaRule = manaRule;
		
		UpdatePopupBounds ();
		
		largeManaLabel.text = manaRule.largeSideMana.ToString();
		// The checked sprite is the stored state of the checkbox; OnClose reads it back.
		checkboxChecked.enabled = manaRule.wellDegrades;
		
		string nameToDisplay = string.Empty;
		if (!string.IsNullOrEmpty(manaRule.name)) {
			nameToDisplay = manaRule.name;
		}
		
		zoneNameInput.value = nameToDisplay;
	}
	
	public void SetLargeSideMana(int mana) {
		// Both sides get the same value. For example, 3 gives 3 large and 3 small, and the label
		// shows "3".
		manaRule.largeSideMana = mana;
		manaRule.smallSideMana = mana;
		largeManaLabel.text = mana.ToString();
	}
	
	public void SetDegrades(bool degrades) {
		manaRule.wellDegrades = degrades;
		checkboxChecked.enabled = degrades;
	}
	
	public void OnDegradesCheckboxClicked() {
		SetDegrades(!manaRule.wellDegrades);
	}
	
	public void OnRemoveClicked() {
		MapBuilderModuleV7.MapBuilder.MapModule.DeleteZone(selectedZone);
	}
	
	public override Vector3 CalculateDisplayPosition(Vector3 clickPoint) {
		this.clickPoint = clickPoint;
		return Vector3.zero;
	}
	
	public override void OnClose()
	{
		// An empty label is treated as zero. Otherwise the text must parse as an integer.
		if (string.IsNullOrEmpty(largeManaLabel.text)) {
			largeManaLabel.text = "0";
		}
		
		var largeMana = System.Convert.ToInt32(largeManaLabel.text);
		
		manaRule.largeSideMana = largeMana;
		manaRule.smallSideMana = largeMana;
		// Every closed well starts in the large state, visible and active, whatever it held
		// before.
		manaRule.manaState = ManaWell.ManaWellState.ManaWellState_Large;
		manaRule.visibleAtStart = true;
		manaRule.isActive = true;
		manaRule.wellDegrades = checkboxChecked.enabled;
		manaRule.name = zoneNameInput.value;
		
		this.selectedZone.manaRule = manaRule;
		
		base.OnClose();
	}
}
