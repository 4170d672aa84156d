/*
 * Shows one army objective's localized name, its value as "N VP", and a checkbox that follows its
 * completion status.
 */
using UnityEngine;

public class ArmyObjectiveWidgetV7 : UIModuleWidget
{
    [SerializeField]
    private UILabel objectiveName;

    [SerializeField]
    private UILabel objectiveValue;

    [SerializeField]
    private UISprite checkboxUnchecked;

    [SerializeField]
    private UISprite checkboxChecked;

    private GolemArcana.ArmyObjective objective;
    private GolemArcana.ObjectiveStatus lastStatus;

    public void SetData(GolemArcana.ArmyObjective objective)
    {
        this.objective = objective;
        this.objectiveName.text = Localize.Strings.T(objective.uiRep.name);
        this.objectiveValue.text = string.Format("{0} VP", objective.intValue);

        lastStatus = objective.status;

        HandleInfo();
    }

    public override void LateUpdate()
    {
        // Skips the checkbox refresh while the status still equals the one recorded in SetData.
        if (this.objective.status == lastStatus) return;
        HandleInfo();
    }

    private void HandleInfo()
    {
        // Exactly one box is enabled: checked for the completed status, unchecked for every other
        // status.
        this.checkboxUnchecked.enabled = ! (objective.status == GolemArcana.ObjectiveStatus.ObjectiveStatus_Completed);
        this.checkboxChecked.enabled = (objective.status == GolemArcana.ObjectiveStatus.ObjectiveStatus_Completed);
    }
}
