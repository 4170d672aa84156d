/*
 * A selectable text row in a menu list. SetOn and SetOff swap the holder and selected sprites, and
 * IsOn reports whether the selected sprite is enabled.
 */
using UnityEngine;

public class MainMenuListItemWidgetV7 : MonoBehaviour
{
	[SerializeField] UIButton button;
	[SerializeField] UISprite holder;
	[SerializeField] UISprite selected;
	[SerializeField] UILabel label;
	
	
	
	public UILabel Label { get { return label; } }
	public UIButton Button { get { return button; } }
	public bool IsOn { get { return selected.enabled; } }
	
	
	public void SetData(string text)
	{
		label.text = text;
	}
	
	public void SetOff()
	{
		holder.enabled = true;
		selected.enabled = false;
	}
	
	public void SetOn()
	{
		holder.enabled = false;
		selected.enabled = true;
	}
	
}
