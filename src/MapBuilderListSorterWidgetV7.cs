/*
 * Shows a title and a subtitle on two serialized labels.
 */
using UnityEngine;

public class MapBuilderListSorterWidgetV7 : UIModuleWidget
{
	[SerializeField]
	private UILabel titleLabel;
	[SerializeField]
	private UILabel subTitleLabel;
	
	public void SetData(string title, string subTitle)
	{
		titleLabel.text = title;
		subTitleLabel.text = subTitle;
	}
}
