/*
 * Fills one battle-log row with its text and a banner for the acting player, and on press asks the
 * supervising module to focus the camera on the logged region.
 */
using UnityEngine;

using GolemArcana;


public class BattleLogListItemWidgetV7 : MonoBehaviour
{
    [SerializeField] private UILabel logLabel;

    private GameSuperviewModuleV7 parent;

    private Region logRegion;

    [SerializeField]
    private BannerTabWidgetAnchorV7 bannerWidgetAnchor;

    public void SetData(string logString, Region region, ArmyMakeup makeup, int playerNumber, GameSuperviewModuleV7 parent)
    {
        this.logLabel.text = logString;
        this.logRegion = region;

        // The banner widget is created on the first call and reused after that.
        if (!this.bannerWidgetAnchor.ObjectCreated)
            this.bannerWidgetAnchor.CreateObject();

        // The same player number is passed as both player arguments.
        this.bannerWidgetAnchor.Widget.SetData(makeup, playerNumber, playerNumber);
        this.bannerWidgetAnchor.Widget.EnableSigil();

        this.parent = parent;
    }

    public void LogItemPressed()
    {
        // Relies on SetData having run, because the parent and region are set only there.
        parent.FocusCameraOnRegion(logRegion);
    }
}
