/*
 * Popup that asks for a save name and saves the current game. CreateMe takes a pooled instance and
 * SetCallbacks stores the saved and cancel callbacks and clears the input. SaveClicked rejects a
 * blank name or one with illegal filename characters, then DoSave shows the saving section, waits
 * one frame, saves, calls the saved callback and pools. Back calls the cancel callback and pools,
 * and OnPooled clears both callbacks so a reused popup cannot fire old ones.
 */
using System;
using System.Collections;
using GolemArcana;
using UnityEngine;

public class SaveGamePopup : UIModule
{
	private static string prefab = "UIPrefabs/SaveGamePopup";

	[SerializeField]
	private UIInput inputLabel;

	[SerializeField]
	private UILabel backButtonLabel;

	[SerializeField]
	private UILabel saveButtonLabel;

	[SerializeField]
	private GameObject savingSection;

	[SerializeField]
	private UILabel savingLabel;

	private Action cancelClickCallback;

	private Action saveClickCallback;

	public static SaveGamePopup CreateMe(Action savedCallback, Action cancelCallback)
	{
		SaveGamePopup moduleByType = UIModule.GetModuleByType<SaveGamePopup>(prefab);
		moduleByType.SetCallbacks(savedCallback, cancelCallback);
		return moduleByType;
	}

	private void Awake()
	{
		backButtonLabel.text = Localize.Strings.T("BACK");
		saveButtonLabel.text = Localize.Strings.T("SAVE");
		inputLabel.defaultText = Localize.Strings.T("File Name");
		savingLabel.text = Localize.Strings.T("PLEASE WAIT, SAVING.");
		savingSection.SetActive(false);
	}

	private void SetCallbacks(Action savedCallback, Action cancelCallback)
	{
		cancelClickCallback = cancelCallback;
		saveClickCallback = savedCallback;
		inputLabel.value = string.Empty;
		savingSection.SetActive(false);
	}

	private void ClearCallbacks()
	{
		cancelClickCallback = null;
		saveClickCallback = null;
	}

	protected override void OnPooled()
	{
		ClearCallbacks();
		savingSection.SetActive(false);
		base.OnPooled();
	}

	/// <summary>
	/// An empty or omitted text keeps the label's current wording.
	/// </summary>
	public void ShowSavingSection(string text = "")
	{
		savingSection.SetActive(true);
		if (!string.IsNullOrEmpty(text))
		{
			savingLabel.text = text;
		}
	}

	public void SetPanelDepth(int depth)
	{
		myPanel.depth = depth;
	}

	public void BackClicked()
	{
		if (cancelClickCallback != null)
		{
			cancelClickCallback();
		}
		Pool();
	}

	public void SaveClicked()
	{
		string text = inputLabel.value;
		if (string.IsNullOrEmpty(text))
		{
			Popup.ShowPopup(this, Localize.Strings.T("Name cannot be blank"), Localize.Strings.T("Please enter a valid name for your save."), null, null, Popup.PopupSize.Small, true);
			return;
		}
		if (Utilities.FilenameContainsIllegalCharacters(text))
		{
			Popup.ShowPopup(this, Localize.Strings.T("Invalid name"), Localize.Strings.T("Save name contains invalid characters"), null, null, Popup.PopupSize.Small, true);
			return;
		}
		// A missing game root or game model throws instead of saving.
		GameRoot gameRoot = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
		if (gameRoot != null)
		{
			GameModel gameModel = gameRoot.GetGameModel();
			if (gameModel != null)
			{
				StartCoroutine(DoSave(text, gameModel));
				return;
			}
			throw new ApplicationException("SaveGamePopup::NO GAME MODEL");
		}
		throw new ApplicationException("SaveGamePopup::NO GAME ROOT");
	}

	private IEnumerator DoSave(string fileName, GameModel model)
	{
		savingSection.SetActive(true);
		// Waits one frame so the saving section is drawn before the synchronous SaveGame call
		// runs.
		yield return null;
		SaveManager.SaveGame(fileName, model, false, false);
		if (saveClickCallback != null)
		{
			saveClickCallback();
		}
		// Pools after the callback, so the callback runs while the popup is still live.
		Pool();
	}
}
