/*
 * Fullscreen overview module that points the camera at the current army when it is created and
 * whenever it becomes visible again.
 */
using UnityEngine;
using GolemArcana;

public class GameOverviewModuleV6 : UIModule
{
    private GameRoot gameRoot;
    private GameModel gameModel;

    private static readonly string prefabName = "UIPrefabs/GameOverviewModuleV6";
    public static GameOverviewModuleV6 CreateMe()
    {
        GameOverviewModuleV6 module = UIModule.GetModuleByType<GameOverviewModuleV6>(GameOverviewModuleV6.prefabName);
        module.Initialize();
        return module;
    }

    private void Initialize()
    {
        isFullscreen = true;
        Refresh();
    }

    protected override void HandleVisibility()
    {
        // Refresh runs only when SetRepresentationActive reports a flip while visible, and the
        // visibility triggers start only when the representation is switched on.
        bool flip = SetRepresentationActive(Visible);

        if (flip && Visible)
        {
            Refresh();
        }

        if (flip && representationOn == true)
        {
            this.StartCoroutine(base.HandleVisibilityTriggers());
        }
    }

    /// <summary>
    /// Looks up the game root and model again on every call; with no current army the camera is
    /// left where it is.
    /// </summary>
    void Refresh()
    {
        this.gameRoot = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;

        this.gameModel = gameRoot.GetGameModel();
        GolemArcana.Army army = gameModel.GetArmy(gameModel.CurrentArmy);
        if (army != null)
        {
            gameRoot.SetCameraToArmy(this, army);
        }
    }
}
