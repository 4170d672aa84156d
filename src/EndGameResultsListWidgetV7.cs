/*
 * One row of end-game results, showing the victory state, a banner, victory points, army name and
 * faction. It keeps the army so that a click can pass it to the supplied callback.
 */
using UnityEngine;
using System;
using GolemArcana;

public class EndGameResultsListWidgetV7 : MonoBehaviour {

    [SerializeField]
    private UILabel victoryHeaderLabel;
    [SerializeField]
    private UILabel vpLabel;
    [SerializeField]
    private UILabel armyNameLabel;
    [SerializeField]
    private UILabel factionLabel;
    [SerializeField]
    private BannerWidgetAnchorV7 bannerAnchor;

    private Army army;
    private Action<Army> clickCallback;

    public void SetData(string victoryState, Army army, Action<Army> clickCallback)
    {
        victoryHeaderLabel.text = victoryState;
        if (!bannerAnchor.ObjectCreated)
        {
            bannerAnchor.CreateObject();
        }
        // The player number goes along with the makeup, so the banner can fall back to the
        // player's colour.
        bannerAnchor.Widget.SetData(army.ArmyMakeup, army.PlayerNumber);
        vpLabel.text = Localize.Strings.T("{0} VP",army.VictoryPoints);
        armyNameLabel.text = army.ArmyName;
        // The faction label comes from the enum name, turning underscores into spaces and removing
        // "Faction ". For example, Faction_None becomes "Faction None" and then "None", which is
        // then localized.
        factionLabel.text = Localize.Strings.T(army.Faction.ToString().Replace("_", " ").Replace("Faction ", string.Empty));
        this.army = army;
        this.clickCallback = clickCallback;
    }

    public void OnClickCallback()
    {
        // Nothing happens if SetData has not supplied both an army and a callback.
        if (clickCallback != null && army != null)
        {
            clickCallback(army);
        }
    }
}
