/*
 * One block in the credits list, with a header label above an entries label. It scrolls with its
 * parent CreditsModuleV7, and a click on it calls back into that module.
 */
using UnityEngine;

public class CreditsEntry : MonoBehaviour {

	[SerializeField]
	private UILabel				header;
	[SerializeField]
	private UILabel				entries;
	[SerializeField]
	private UIWidget			rootWidget;
	[SerializeField]
	private UIDragScrollView	scrollDrag;

	private CreditsModuleV7		parent;	//credits module taht contains this object

	/// <summary>
	/// The block's height is the sum of the two label heights, which the caller can use for layout.
	/// </summary>
	public int GetHeight()
	{
		return header.height + entries.height;
	}
	
	public void SetData(CreditsModuleV7 parent, string header, string entries)
	{
		this.parent = parent;
		// Linking the drag handler to the parent's scroll view lets a drag that starts on this
		// entry scroll the whole list.
		scrollDrag.scrollView = parent.ScrollView;
		SetValue(header, this.header);
		SetValue(entries, this.entries);
		// The widget is resized and its bounds recalculated only after both labels hold their new
		// text.
		rootWidget.MakePixelPerfect();
		rootWidget.CalculateBounds();
	}

	private void SetValue(string value, UILabel label)
	{
		// Null and empty values both become an empty string, so the label never holds null.
		if(string.IsNullOrEmpty(value))
		{
			label.text = string.Empty;
		}
		else
		{
			label.text = value;
		}
		label.CalculateBounds();
	}

    public void OnClick()
    {
		parent.Pool();
    }
}
