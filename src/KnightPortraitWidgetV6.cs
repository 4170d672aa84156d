/*
 * Shows a knight's uppercased name and portrait. In small-portrait mode it only hides the name
 * group and leaves the label and portrait untouched.
 */
using UnityEngine;
using GolemArcana;

public class KnightPortraitWidgetV6 : UIModuleWidget
{
	
	[SerializeField] GameObject nameGroup;

	[SerializeField] UILabel knightName;
	[SerializeField] KnightPortraitWidgetAnchorV7 portraitAnchor;
	
	
	public void SetData(Knight knight, bool useSmallPortrait = false)
	{
		if (useSmallPortrait)
		{
			nameGroup.SetActive(false);
		}
		else
		{
			knightName.text = knight.NameLocalize.ToUpperInvariant();
			portraitAnchor.Widget.SetData(knight);
		}
	}
}
