/*
 * Shows one army's player name, army name, victory points and banner, then fills a scrolling grid
 * with one widget per completed victory-point objective. SetData first tears down the widgets from
 * any earlier call and fills the labels. It then hands widget creation to ContentManager as a
 * buffered process, and the grid's reposition callback resets the scroll view once rows are laid
 * out. It also points the camera at the army when its battle state is active, or at the map
 * otherwise. OnPooled unregisters the module from the focus camera manager and unhides an
 * EndGameResultsModule parent.
 */
using UnityEngine;
using System.Collections.Generic;

public class ArmyObjectiveBreakdownArmyModuleV7 : UIModule {

#region serializable vars

	[SerializeField]
	private GameObject listItemPrefab;

  [SerializeField]
  private UILabel VPLabel;

  [SerializeField]
  private UILabel playerLabel;

  [SerializeField]
  private UILabel armyLabel;

  [SerializeField]
  private BannerWidgetAnchorV7 bannerAnchor;

  [SerializeField]
  private UIPanel thisPanel;
  [SerializeField]
  private UIPanel dragPanel;
  [SerializeField]
  private UIScrollView scrollView;
  [SerializeField]
  private UIGrid listGrid;
  [SerializeField]
  private UIScrollBar scrollBar;
  [SerializeField]
  private UIPanel borderPanel;
  [SerializeField]
  private GameObject ctaRoot;
  [SerializeField]
  private UILabel ctaLabel;

#endregion

#region non inspector vars

  [System.NonSerialized]
  private GolemArcana.Army army;

  private GameRoot groot;
  private FocusCameraManagerV5 focusCamera;
  /// <summary>
  /// Holds the rows made by the last SetData; Reset destroys each one and empties the list, so it
  /// only tracks the current army's rows.
  /// </summary>
  private List<ArmyObjectiveWidgetV7> objectiveWidgets = new List<ArmyObjectiveWidgetV7>();

#endregion

  private static readonly string prefabName = "UIPrefabs/ArmyObjectiveBreakdownArmyModuleV7";

  public static ArmyObjectiveBreakdownArmyModuleV7 CreateMe() {
    return UIModule.GetModuleByType<ArmyObjectiveBreakdownArmyModuleV7>(prefabName);
  }

  /// <summary>
  /// ctaText is optional; when it is null or empty the call-to-action root stays hidden, because
  /// Reset has just deactivated it.
  /// </summary>
  public void SetData(GolemArcana.Army army, string ctaText = null) {
    Reset();

    this.army = army;
    playerLabel.text = ServerManager.playerData[army.playerId].name;
    armyLabel.text = army.ArmyName;
    VPLabel.text = string.Format("{0} VP", this.army.VictoryPoints);
    bannerAnchor.Widget.SetData(army.ArmyMakeup, this.army.PlayerNumber);

    // The row-building loop runs as a ContentManager buffered process and ends by calling
    // FinishBufferedProcess to report that its work is done.
    ContentManager.Instance.AddBufferedProcess(() => {
      for (int i = 0; i < this.army.victoryPointObjectives.Count; i++) {
        GolemArcana.ArmyObjective objective = army.victoryPointObjectives[i];

        // Only completed objectives get a row, and any other status is skipped, so an army with no
        // completed objectives shows an empty list.
        if (objective.status != GolemArcana.ObjectiveStatus.ObjectiveStatus_Completed) {
          continue;
        }

        GameObject objectiveObj = GameObject.Instantiate(listItemPrefab) as GameObject;
        // Zeroing the local position and setting unit scale after parenting leaves the item at the
        // grid origin; the grid places it when it repositions.
        objectiveObj.transform.parent = listGrid.transform;
        objectiveObj.transform.localPosition = Vector3.zero;
        objectiveObj.transform.localScale = Vector3.one;
        objectiveObj.name = Localize.Strings.T(objective.uiRep.name);
      
        ArmyObjectiveWidgetV7 widget = objectiveObj.GetComponent<ArmyObjectiveWidgetV7>();
        objectiveWidgets.Add(widget);
        widget.SetData(objective);
        // Flagging repositionNow after each add makes the grid lay out the new row.
        listGrid.repositionNow = true;
      }

      ContentManager.Instance.FinishBufferedProcess();
    }, null);

    listGrid.repositionNow = true;
    // The grid resets the scroll view every time it re-lays out rows, including the rows added
    // later by the buffered process.
    listGrid.onReposition = () => {
        scrollView.ResetPosition();
    };
    scrollView.ResetPosition();

    groot = GetGameRootHelper.GetGameRoot(UIManager.Instance.Root);
    focusCamera = groot.FocusCameraManager;
    // Only an army that is still active in battle gets the camera; any other battle state shows
    // the map instead.
    if (army.BattleState == GolemArcana.Army.ArmyBattleState.ArmyBattleState_Active) {
      groot.SetCameraToArmy(this, army);
    } else {
      groot.SetCameraToMap(this);
    }

    if (!string.IsNullOrEmpty(ctaText)) {
      ctaLabel.text = ctaText;
      ctaRoot.SetActive(true);
    }
  }

  /// <summary>
  /// Each old widget is deactivated and unparented before Destroy, so it leaves the grid at once
  /// even though Unity destroys it only at the end of the frame.
  /// </summary>
  private void Reset() {

    for (int i = 0; i < objectiveWidgets.Count; i++) {
      GameObject obj = objectiveWidgets[i].gameObject;
      obj.SetActive(false);
      obj.transform.parent = null;
      GameObject.Destroy(obj);
    }
    objectiveWidgets.Clear();

    ctaRoot.SetActive(false);
  }

  public void OnExitClick() {
    Pool();
  }

  protected override void OnPooled()
  {
    if (focusCamera != null) {
      focusCamera.UnregisterModule(this);
    }

    // When this module was opened from an EndGameResultsModule, that parent is shown again as this
    // one closes.
    if (TreeParent is EndGameResultsModule) {
      (TreeParent as EndGameResultsModule).Unhide();
    }

    base.OnPooled();
  }
}
