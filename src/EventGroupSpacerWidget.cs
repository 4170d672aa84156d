/*
 * Sets the heading label that separates groups of events.
 */
using UnityEngine;

public class EventGroupSpacerWidget : UIModuleWidget {

    [SerializeField]
    private UILabel spacerTypeLabel;

    public void SetData(string groupName)
    {
        spacerTypeLabel.text = groupName;
    }
}
