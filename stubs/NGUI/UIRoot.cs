// Stands in for the NGUI UI toolkit: the root of a UI, which sets the virtual screen height its widgets are laid out in.
using UnityEngine;

public class UIRoot : MonoBehaviour {
	/// <summary>
	/// The virtual height of the screen in UI pixels; 0 uses the real screen height.
	/// </summary>
	public int manualHeight = 720;

	public int activeHeight {
		get { return manualHeight > 0 ? manualHeight : Screen.height; }
	}
}
