/*
 * A selectable scenario row whose data object is cast to Scenario. A "NEW" tag shows the new label
 * and shifts the title right.
 */
using UnityEngine;
using System;
using GolemArcana;

public class SelectScenarioListItemWidgetV7 : MonoBehaviour
{
	[SerializeField] UISprite holder;
	[SerializeField] UISprite selected;

	[SerializeField] UILabel titleLabel;
	[SerializeField] UILabel playersLabel;
	[SerializeField] UILabel nameLabel;
	[SerializeField] UILabel newLabel;
	
	[SerializeField] UIButton button;
	
	[NonSerialized]public object data;
	
	
	public UIButton Button {get {return button;}}
	public bool IsOn { get { return selected.enabled; } }
	
	public void SetData(string title, string players, string name, object data = null)
	{
		titleLabel.text = title;
		
		// A non-null object that is not a Scenario throws InvalidCastException. A null one skips
		// the tag layout, leaving the label and title position as they were.
		Scenario scenario = (Scenario)data;
		
		
		if(scenario != null && !String.IsNullOrEmpty(scenario.tags))
		{
			string[] tags = scenario.tags.Split(',');

			bool newTag = false;

			// Tags are split on ',' without trimming, so only an exact "NEW" counts. The title x
			// is 120 with the label and 20 without.
			foreach(string tag in tags)
			{
				if(tag == "NEW")
				{
					newTag = true;
					break;
				}
			}
			
			Vector3 titlePos = titleLabel.transform.localPosition;
			
			if(newTag)
			{
				newLabel.enabled = true;
				titlePos.x = 120;
			}
			else
			{
				newLabel.enabled = false;
				titlePos.x = 20;
			}
			titleLabel.transform.localPosition = titlePos;
		}

		playersLabel.text = players;
		nameLabel.text = name;
		
		this.data = data;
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
