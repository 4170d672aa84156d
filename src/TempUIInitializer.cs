/*
 * Wires parents and representations through the first child UIModule's tree, makes that module
 * UIManager's root, activates it and destroys this initializer.
 */
using UnityEngine;
using GolemArcana;

public class TempUIInitializer : MonoBehaviour
{
	private void Start()
	{
		UIModule gameRoot = GetComponentsInChildren<UIModule>(true)[0];
		SetTreeParentIfNull(null, gameRoot);
		LazySingletonBehavior<UIManager>.Instance.SetRoot(gameRoot);

		gameRoot.gameObject.SetActive(true);
		
		Destroy(gameObject);
	}
	
	private void SetTreeParentIfNull(UIModule parent, UIModule child)
	{
		if (child == null) return;

		if (child.TreeParent == null) child.TreeParent = parent;
		child.SetupRepresentaiton();
		
		foreach (UIModule module in child.GetChildren())
		{
			SetTreeParentIfNull(child, module);
		}
	}
}
