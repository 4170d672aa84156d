/*
 * Toggles a checked icon on click and reports the new state for its tileset number to a shared
 * manager, while disabled ignoring clicks.
 */
using UnityEngine;

public class SelectScenarioTilesetCheckbox : MonoBehaviour {

	[SerializeField]
	private UISprite checkedIcon;

	[SerializeField]
	private UISprite uncheckedIcon;

	[SerializeField]
	private SelectScenarioTilesetCheckManager manager;

	[SerializeField]
	private int tileSetNumber;

	private bool isEnabled = true;

	public void OnClicked() {
		if (!isEnabled) {
			return;
		}
		// Toggle checked icon visibility
		checkedIcon.enabled = !checkedIcon.enabled;

		manager.SetCheckedState (tileSetNumber, checkedIcon.enabled);
	}

	public void SetEnabled(bool state) {
		isEnabled = state;
		Color c = uncheckedIcon.color;
		if (isEnabled) {
			c.a = 1f;
		} else {
			c.a = 0.5f;
		}
		uncheckedIcon.color = c;
		// Both icons take the unchecked icon's color, with alpha 1 when enabled or 0.5 when
		// disabled, so a disabled checkbox looks dimmed.
		checkedIcon.color = c;
	}
}
