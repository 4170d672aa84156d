public class DebugPopup : UIModule
{
	private const string PREFAB_NAME = "UIPrefabs/DebugPopup";

	// Attaching this here helps us navigate when we save from the Unity editor without running
	#pragma warning disable 0649
	[UnityEngine.SerializeField] private UIButton closeButton;
	[UnityEngine.SerializeField] private UILabel text;
	#pragma warning restore 0649

	private string desiredText = string.Empty;

	/// <summary>
	/// The label is not written here; Update copies the text into it on the next frame.
	/// </summary>
	public static DebugPopup CreateMe(string text)
	{
		DebugPopup popup = GetModuleByType<DebugPopup>(PREFAB_NAME);
		popup.isFullscreen = true;
		popup.desiredText = text;
		return popup;
	}

	private void Update()
	{
		if (!text.enabled) { text.enabled = true; }

		// To avoid excess render calls, only update when desired
		if (text.text != desiredText)
		{
			text.text = desiredText;
		}
	}

	protected override void OnPooled()
	{
		base.OnPooled();
	}

	public void Close()
	{
		Pool();
	}
}
