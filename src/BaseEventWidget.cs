/*
 * Shows one event's name, location, start date and address, and offers share and clear actions for
 * it. SetData stores the event, the two share URLs and the clear callback, then fills the labels
 * and resets their colour to white. The share and clear handlers later read those stored values,
 * so SetData must run before any button is pressed.
 */
using UnityEngine;

public class BaseEventWidget : UIModuleWidget {

	public delegate void OnClearEventClicked(GolemEvent golemEvent);

	[SerializeField]
	private UILabel eventNameLabel;
	[SerializeField]
	private UILabel eventLocationLabel;
	[SerializeField]
	private UILabel eventDateLabel;
    [SerializeField]
    private UILabel eventAddressLabel;

	[SerializeField]
	private GameObject	closeButtonObject;
	[SerializeField]
	private GameObject	shareButtonsObject;

	private GolemEvent	golemEvent;
	private string		facebookURL = string.Empty;
	private string		twitterURL = string.Empty;
	private OnClearEventClicked onClearEventClickedCallback;

	public GolemEvent CurrentGolemEvent
	{
		get { return golemEvent; }
	}

	/// <summary>
	/// Any label colour set earlier is overwritten with white on every call.
	/// </summary>
	public void SetData(GolemEvent golemEvent, string facebookURL, string twitterURL, OnClearEventClicked onClearEventClickedCallback)
	{
		this.golemEvent = golemEvent;
		this.facebookURL = facebookURL;
		this.twitterURL = twitterURL;
		this.onClearEventClickedCallback = onClearEventClickedCallback;

		UpdateLabels();
		
		SetLabelsColor(Color.white);
	}
	
	public void SetLabelsColor(Color color)
	{
		eventNameLabel.color = color;
		eventLocationLabel.color = color;
		eventDateLabel.color = color;
        eventAddressLabel.color = color;
	}

	public void SetShareButtonsActive(bool active)
	{
		// Comparing with activeSelf first means SetActive is only called when the state actually
		// changes.
		if(shareButtonsObject.activeSelf != active)
		{
			shareButtonsObject.SetActive(active);
		}
	}

	public void SetClearEventButtonActive(bool active)
	{
		if(closeButtonObject.activeSelf != active)
		{
			closeButtonObject.SetActive(active);
		}
	}

	private void UpdateLabels ()
	{
		eventNameLabel.text = golemEvent.Name;
		eventLocationLabel.text = golemEvent.Location;
		// Only the date part of StartTime is shown, in the current culture's short date format.
		eventDateLabel.text = golemEvent.StartTime.ToShortDateString();
        eventAddressLabel.text = golemEvent.Address;
    }

	/*************
	 * 
	 * Share Button Events
	 * 
	 */

	public void ShareFacebookClicked()
	{
		// The share page opens only when a URL was supplied. The stored URL is appended as-is to
		// the query string.
		if(!string.IsNullOrEmpty(facebookURL))
		{
			Application.OpenURL("https://www.facebook.com/sharer/sharer.php?u="+facebookURL);
		}
	}

	public void ShareTwitterClicked()
	{
		if(!string.IsNullOrEmpty(twitterURL))
		{
			Application.OpenURL("https://twitter.com/home?status="+twitterURL);
		}
	}

	public void ClearEventClicked()
	{
		// Hands back the event stored by SetData, so the owner can tell which entry asked to be
		// cleared.
		if(onClearEventClickedCallback != null)
		{
			onClearEventClickedCallback(golemEvent);
		}
	}
}
