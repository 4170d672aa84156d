/*
 * A scenario entry showing a name and an army point value. Selected and Deselect only toggle the
 * pip, while a click runs the callback given to SetData.
 */
using UnityEngine;

public class SelectScenarioEntryV6 : MonoBehaviour
{
	public delegate void OnEntryClickedCallback();
	
	
	[SerializeField] UISprite selectedPip;

	[SerializeField] UILabel scenarioName;
	[SerializeField] UILabel scenarioPoints;
	
	OnEntryClickedCallback onEntryClickedCallback;
	
	
	public void SetData(string scenarioName, int armyPointValue, OnEntryClickedCallback onClickCallback)
	{
		this.scenarioName.text = scenarioName;
		scenarioPoints.text = armyPointValue.ToString();
		
		onEntryClickedCallback = onClickCallback;
	}
	
	public void Selected()
	{
		selectedPip.enabled = true;
	}
	
	public void Deselect()
	{
		selectedPip.enabled = false;
	}
	
	public void OnClicked()
	{
		// With no callback set, the click is ignored.
		if (onEntryClickedCallback != null)
		{
			onEntryClickedCallback();
		}
	}
}
