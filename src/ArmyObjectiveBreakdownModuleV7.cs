/*
 * Lays out a side-by-side comparison of up to two armies. It creates one
 * ArmyObjectiveBreakdownArmyModuleV7 child for each non-null army and moves that child to the left
 * or right anchor transform. SetData pools the children from any previous call first, so calling
 * it again replaces the panels instead of adding more.
 */
using UnityEngine;

public class ArmyObjectiveBreakdownModuleV7 : UIModule {

  #region inspector vars

  [SerializeField]
  private Transform leftTransform;

  [SerializeField]
  private Transform rightTransform;

  #endregion

  #region non inspector vars

  private GameRoot gameRoot;

  private GolemArcana.Army leftArmy;
  private GolemArcana.Army rightArmy;

  #endregion

  private static string prefabName = "UIPrefabs/ArmyObjectiveBreakdownModuleV7";

  public static ArmyObjectiveBreakdownModuleV7 CreateMe()
  {
    ArmyObjectiveBreakdownModuleV7 module = GetModuleByType<ArmyObjectiveBreakdownModuleV7>(prefabName);

    return module;
  }

  /// <summary>
  /// Either army may be null, and a null side gets no panel, as on a carousel page that holds one
  /// army. Each child is added to this module before its position and data are set.
  /// </summary>
  public void SetData(GolemArcana.Army leftArmy, GolemArcana.Army rightArmy) {
    Reset();

    this.leftArmy = leftArmy;
    this.rightArmy = rightArmy;
    if (this.leftArmy != null) {
      ArmyObjectiveBreakdownArmyModuleV7 objectiveBreakdownArmyModuleLeft = ArmyObjectiveBreakdownArmyModuleV7.CreateMe();
      AddChild(objectiveBreakdownArmyModuleLeft);
      objectiveBreakdownArmyModuleLeft.transform.position = leftTransform.position;
      objectiveBreakdownArmyModuleLeft.SetData(leftArmy);
    }
    if (this.rightArmy != null) {
      ArmyObjectiveBreakdownArmyModuleV7 objectiveBreakdownArmyModuleRight = ArmyObjectiveBreakdownArmyModuleV7.CreateMe();
      AddChild(objectiveBreakdownArmyModuleRight);
      objectiveBreakdownArmyModuleRight.transform.position = rightTransform.position;
      objectiveBreakdownArmyModuleRight.SetData(rightArmy);
    }
  }

  protected void Reset()
  {
    PoolChildren();
  }

  protected override void OnPooled()
  {
    base.OnPooled();
  }
}
