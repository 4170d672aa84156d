/*
 * Fills the carousel's status page for one army with a title from the caller, the owner's name
 * looked up in ServerManager.playerData by playerId, and the army name. It also sets the victory
 * points as "N VP", so 12 gives "12 VP", and sets the banner from the army makeup and player
 * number. Calling SetData again overwrites every label.
 */
using UnityEngine;

public class ArmyObjectiveStatusModuleV7 : UIModule {

#region serializable vars

  [SerializeField]
  private UILabel titleLabel;

  [SerializeField]
  private UILabel VPLabel;

  [SerializeField]
  private UILabel playerLabel;

  [SerializeField]
  private UILabel armyLabel;

  [SerializeField]
  private BannerWidgetAnchorV7 bannerAnchor;

#endregion

#region non inspector vars

  private GolemArcana.Army army;

#endregion

  private static readonly string prefabName = "UIPrefabs/ArmyObjectiveStatusModuleV7";

  public static ArmyObjectiveStatusModuleV7 CreateMe() {
    return UIModule.GetModuleByType<ArmyObjectiveStatusModuleV7>(prefabName);
  }

  public void SetData(GolemArcana.Army army, string titleMessage, bool isVictoryScreen) {
    this.army = army;
    titleLabel.text = titleMessage;
    playerLabel.text = ServerManager.playerData[army.playerId].name;
    armyLabel.text = this.army.ArmyName;
    VPLabel.text = string.Format("{0} VP", this.army.VictoryPoints);
    bannerAnchor.Widget.SetData(army.ArmyMakeup, this.army.PlayerNumber);
  }

  protected override void OnPooled()
  {
    base.OnPooled();
  }
}
