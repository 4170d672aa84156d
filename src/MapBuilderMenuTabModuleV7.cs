/*
 * Menu tab of the map builder's options tray that turns button clicks into scenario saves, copies,
 * deletions and exits, all acting on the shared MapBuilderModuleV7.MapBuilder and its
 * ActiveScenario. Saving a copy re-titles the scenario and gives it a fresh UserScenario ID before
 * saving, so the editor works on the copy afterwards. Exit and delete go through confirmation
 * popups whose accept callbacks run ConfirmExit or ConfirmDelete, and save-and-exit leaves only
 * when the save succeeded.
 */
using System;
using GolemArcana;
using Localize;

/// <summary>
/// Provides the UI Controls for convenience functions, such as saving, copying, deleting and exiting
/// </summary>
public class MapBuilderMenuTabModuleV7 : MapBuilderTabModuleV7
{
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject SaveScenarioButtonObj = null;
	
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject DeleteScenarioButtonObj = null;

	private const string prefabName = "UIPrefabs/MapBuilderMenuTabModuleV7";

	public static MapBuilderMenuTabModuleV7 CreateMe(MapBuilderOptionsTrayV7 parentTray)
	{
		MapBuilderMenuTabModuleV7 ret = UIModule.GetModuleByType<MapBuilderMenuTabModuleV7>(prefabName);
		ret.parentTray = parentTray;
		return ret;
	}

	public override void SetOnscreen(bool value)
	{
		base.SetOnscreen(value);
		// IsOnScreen is checked after the base call, so the buttons follow the state the base
		// class settled on. Save and delete appear only for user scenarios; built-in ones can only
		// be copied.
		if (IsOnScreen)
		{
			bool isUserScenario = MapBuilderModuleV7.MapBuilder.ActiveScenario.isUserScenario;
			SaveScenarioButtonObj.SetActive(isUserScenario);
			DeleteScenarioButtonObj.SetActive(isUserScenario);
		}
	}

	public void SaveScenarioClicked()
	{
		bool result = MapBuilderModuleV7.MapBuilder.SaveScenario();
		if (result)
		{
			MapBuilderModuleV7.MapBuilder.TitleBar.RefreshScenarioList();
		}
	}

	public void SaveCopyClicked()
	{
		// Read before SaveCopy, because SaveCopy re-titles the scenario and SaveScenario rebuilds
		// uiRep from the title, so afterwards the name is already the "Copy of" one.
		string previousName = MapBuilderModuleV7.MapBuilder.ActiveScenario.uiRep.name;
		bool result = SaveCopy();
		if (result)
		{
			MapBuilderModuleV7.MapBuilder.TitleBar.SetStatusText(Strings.T("DUPLICATED: {0}", previousName));
			MapBuilderModuleV7.MapBuilder.TitleBar.RefreshScenarioList();
		}
	}

	private bool SaveCopy()
	{
		// SaveScenario builds the saved name from TitleBar.ScenarioTitle, so setting the title
		// first is what names the copy. The new ID makes the save go to a new file, and the active
		// scenario stays the copy after this returns.
		string previousName = MapBuilderModuleV7.MapBuilder.ActiveScenario.uiRep.name;
		MapBuilderModuleV7.MapBuilder.TitleBar.SetTitle(Strings.T("Copy of {0}", previousName));
		MapBuilderModuleV7.MapBuilder.ActiveScenario.scenarioID = string.Format("UserScenario{0}", MapBuilderModuleV7.GenerateRandomScenarioID());
		MapBuilderModuleV7.MapBuilder.ActiveScenario.isUserScenario = true;
		return MapBuilderModuleV7.MapBuilder.SaveScenario();
	}

	public void SaveAndExitClicked()
	{
		bool saveSuccess = false;
		// Built-in scenarios are saved as a copy; if any validation in SaveScenario fails, the
		// user stays in the editor.
		if (!MapBuilderModuleV7.MapBuilder.ActiveScenario.isUserScenario)
		{
			saveSuccess = SaveCopy();
		}
		else
		{
			saveSuccess = MapBuilderModuleV7.MapBuilder.SaveScenario();
		}

		if (saveSuccess)
		{
			ConfirmExit();
		}
	}

	public void DiscardAndExitClicked()
	{
		Popup confirmDialog = Popup.CreateMe(Strings.T("Discard Changes"), Strings.T("Are you sure you want to exit? Unsaved changes will be lost."), delegate() {
			ConfirmExit();
		}, delegate() {
			// Cancel, do nothing.
		}, Popup.PopupSize.Small);
		confirmDialog.SetIsFullscreen(false);
		LazySingletonBehavior<UIManager>.Instance.Root.AddChild(confirmDialog);
		confirmDialog.SetPanelDepth(100);
	}

	private void ConfirmExit()
	{
		SoundManager.PlaySound(SoundConstants.SFX_ANCIENT_ONE_SCREEN_OPEN_2);
		LazySingletonBehavior<UIManager>.Instance.BurnTree();
		Loader.LoadScene("MainMenu");
	}

	public void DeleteScenarioClicked()
	{
		// Only IDs with the UserScenario prefix are deleted; any other ID gets an error popup and
		// nothing is removed.
		if(!MapBuilderModuleV7.MapBuilder.ActiveScenario.scenarioID.StartsWith("UserScenario"))
		{
            Popup errorDialog = Popup.CreateMe(Strings.T("Cannot Delete Default Scenario"), Strings.T("You can only delete user-created scenarios."), null, null, Popup.PopupSize.Small);
			errorDialog.SetIsFullscreen(false);
			LazySingletonBehavior<UIManager>.Instance.Root.AddChild(errorDialog);
			errorDialog.SetPanelDepth(100);
			return;
		}
		string scenName = Strings.T("Are you sure you want to delete the scenario \"{0}\"? This action cannot be undone!", MapBuilderModuleV7.MapBuilder.ActiveScenario.ScenarioName);
		Popup confirmDialog = Popup.CreateMe(Strings.T("Delete Scenario"), scenName, () => {
			ConfirmDelete();
		}, () => { return ; }, Popup.PopupSize.Small);
		confirmDialog.SetIsFullscreen(false);
		LazySingletonBehavior<UIManager>.Instance.Root.AddChild(confirmDialog);
		confirmDialog.SetPanelDepth(100);
	}
	
	private void ConfirmDelete()
	{
		// DeleteScenario must run first. Its coroutine has no yield before the delete, so
		// StartCoroutine finishes the deletion at once using the current scenarioID, before
		// NewScenario swaps in a fresh scenario with a new ID.
		MapBuilderModuleV7.MapBuilder.DeleteScenario();
		MapBuilderModuleV7.MapBuilder.NewScenario();
		MapBuilderModuleV7.MapBuilder.TitleBar.SetStatusText(Strings.T("DELETED!"));
		MapBuilderModuleV7.MapBuilder.TitleBar.RefreshScenarioList();
	}
}
