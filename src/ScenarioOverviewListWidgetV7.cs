/*
 * Shows one army's entry in the scenario overview: its name, a player-info widget, a background
 * tinted with the army colour, and a bulleted list of its victory-point objectives. OnClicked
 * passes the army stored by SetData to the callback supplied there, and does nothing when that
 * callback is null.
 */
using UnityEngine;
using GolemArcana;
using System;

/// <summary>
/// General widget for showing the objectives in the scenario overview as well as the player information
/// </summary>
public class ScenarioOverviewListWidgetV7 : MonoBehaviour 
{
    [SerializeField]
    private UILabel objectivesHeaderLabel;

    [SerializeField]
    private PlayerInfoWidgetAnchorV6 playerInfoAnchor;

    [SerializeField]
    private UILabel armyHeader;

    [SerializeField]
    private UILabel objectivesLabel;

    [SerializeField]
    private UISprite bgSprite;

    [SerializeField]
    private UIButton button;

    private Army army;
    private Action<Army> clickCallback;

    public void SetData(Army army, Scenario scenario, Action<Army> clickCallback)
    {
        this.army = army;

        this.objectivesHeaderLabel.text = Localize.Strings.T("OBJECTIVES");
        this.armyHeader.text = army.ArmyName;

        // The player-info object is created on first use and reused on later SetData calls.
        if (!this.playerInfoAnchor.ObjectCreated)
        {
            this.playerInfoAnchor.CreateObject();
        }

        this.playerInfoAnchor.Widget.SetData(army);

        string objectivesString = string.Empty;

        // Each description becomes one bullet line. For example, ["Hold A", "Hold B"] builds "-
        // Hold A\n- Hold B\n", and the final newline is trimmed. An army with no rule entry gets
        // an empty label.
        if (scenario.victoryPointRules.ContainsKey(army.PlayerNumber))
        {
            VictoryPointRule rule = scenario.victoryPointRules[army.PlayerNumber];

            for (int i = 0; i < rule.descriptions.Length ; ++i)
            {
                objectivesString += string.Format("- {0}\n", rule.descriptions[i]); 
            }
        }

        objectivesString = objectivesString.TrimEnd(new char[] { '\n' });
        objectivesLabel.text = objectivesString;

        this.bgSprite.color = army.ArmyColor;
        this.clickCallback = clickCallback;
    }

    public void OnClicked()
    {
        if (this.clickCallback != null)
        {
            this.clickCallback.Invoke(army);
        }
    }
}
