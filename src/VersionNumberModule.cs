/*
 * Shows the app version in two ways: a label that switches between short and detailed text when
 * clicked, and, while the debug toggle is on, an immediate-mode GUI button that copies the full
 * build description to the clipboard. Update hides the label whenever debug is on, so only one
 * display shows at a time. Both the detailed label and the copy confirmation revert after two
 * seconds through coroutines started by name.
 */
using System.Collections;
using UnityEngine;

using GolemArcana;

public class VersionNumberModule : UIModule {

	[SerializeField] private UILabel versionLabel;
	[SerializeField] private UIButton versionButton;
	[SerializeField] private UISprite versionBG;

	private string debugVersion;
	private string debugText;
	private Rect versionRect;

	private string shortVersion;
	private string niceVersion;

	[SerializeField] private bool niceVersionEnabled = true;

	private void Awake()
	{
		isFullscreen = false;
		
		// debugVersion keeps the text to copy, and debugText is what the button shows and is
		// swapped temporarily after a copy.
		debugText = debugVersion = "Golem Arcana v"+AppVersionInfo.BundleVersion+" Build Number: "+AppVersionInfo.BuildNumber
			+"\n"+AppVersionInfo.BuildDate+"\n"+AppVersionInfo.BuildStamp;

		// The debug area is 30% of the scaled screen width and 60 units tall.
		versionRect = new Rect(0,0,OnGUIScaleHack.ScreenWidthHack*0.3f,60);
		
		if(niceVersionEnabled)
		{
			niceVersion = string.Format("bin:{0} #{1} [{2}]\ndata:{3} {4}",
				new object[]{AppVersionInfo.BundleVersion, AppVersionInfo.BuildNumber, AppVersionInfo.BuildStamp,
				LazySingletonBehavior<ContentManager>.Instance.RuntimeManifestVersion, "1.2.4"});
			
			shortVersion = string.Format("v{0}:{1}",AppVersionInfo.BundleVersion,"1.2.4");

			SetToShort();
		}
		else
		{
			versionLabel.enabled = false;
			versionButton.enabled = false;
			versionBG.enabled = false;
		}
	}

	private void Update()
	{
		// The flag is written only when it disagrees with the debug state, keeping the label
		// enabled exactly when debug is off.
		if(niceVersionEnabled && versionLabel.enabled == ToggleDebug.DEBUG_ENABLED)
		{
			versionLabel.enabled = !ToggleDebug.DEBUG_ENABLED;
		}
	}

	private void OnGUI()
	{
		if(!ToggleDebug.DEBUG_ENABLED) return;

		OnGUIScaleHack.ScaleGUIMatrix();
		GUILayout.BeginArea(versionRect);

		// The copy goes through a TextEditor select-all. Stopping then starting the named
		// coroutine restarts the two-second revert on repeated clicks; StopCoroutine with a string
		// works only for coroutines started by name.
		if(GUILayout.Button(debugText,GUILayout.Width(versionRect.width),GUILayout.Height(versionRect.height)))
		{
			TextEditor te = new TextEditor();
			te.content = new GUIContent(debugVersion);
			te.SelectAll();
			te.Copy();
			debugText = "Version number\ncopied to clipboard";

			StopCoroutine("ResetDebug");
			StartCoroutine("ResetDebug");
		}

		GUILayout.EndArea();
	}

	private IEnumerator ResetDebug()
	{
		yield return new WaitForSeconds(2);
		debugText = debugVersion;
	}

	/// <summary>
	/// The short form is a faint label with the background hidden; the button default colour
	/// follows the label colour.
	/// </summary>
	private void SetToShort()
	{
		versionLabel.text = shortVersion;
		versionLabel.fontSize = 35;
		versionLabel.color = new Color(0,0,0,0.33f);
		versionButton.defaultColor = versionLabel.color;
		versionButton.isEnabled = true;
		versionBG.enabled = false;
	}

	private void SetToLong()
	{
		versionLabel.text = niceVersion;
		versionLabel.fontSize = 50;
		versionLabel.color = new Color(0,0,0,1);
		versionButton.isEnabled = false;
		versionButton.defaultColor = versionLabel.color;
		versionButton.UpdateColor(true,true);
		versionBG.enabled = true;
	}

	private IEnumerator Reset()
	{
		yield return new WaitForSeconds(2);
		SetToShort();
	}

	/// <summary>
	/// The current display state is read from the label text itself.
	/// </summary>
	private bool IsShortText { get {return versionLabel.text == shortVersion;}}

	/// <summary>
	/// Short to long starts an automatic two-second revert; long to short stops that pending revert
	/// first.
	/// </summary>
	public void OnTextClicked()
	{
		if(IsShortText)
		{
			SetToLong();
			StartCoroutine("Reset");
		}
		else
		{
			StopCoroutine("Reset");
			SetToShort();
		}
	}
}
