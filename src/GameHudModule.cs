/*
 * Draws immediate-mode GUI buttons for the game screen. Ancient Ones and End Turn inject fixed
 * codes through OIDManager, and Exit asks for confirmation before leaving the game. The game model
 * is found on the first frame where it can be reached. The popupBlocks flag stops all drawing
 * while the exit popup is open.
 */
using System;
using GolemArcana;
using Localize;
using UnityEngine;

public class GameHudModule : UIModule {
    private GameRoot gameRoot;
    [NonSerialized]
    private GameModel gameModel;
    /// <summary>
    /// Set when Exit is pressed and cleared only by the exit popup's cancel callback.
    /// </summary>
    private bool popupBlocks = false;

    public static GameHudModule CreateMe() {
        return UIModule.GetModuleByType<GameHudModule>(null);
    }

    private void OnGUI() {
        if(popupBlocks) {
            // when popup is up, disallow input
            return;
        }

        OnGUIScaleHack.ScaleGUIMatrix();

        // The model is looked up on demand; until the manager, the game root and the model are all
        // available, the frame draws nothing.
        if(gameModel == null) {
            if(manager == null) {
                return;
            }

            gameRoot = GetGameRootHelper.GetGameRoot(this);
            if(gameRoot != null) {
                gameModel = gameRoot.GetGameModel();
            }

            if(gameModel == null) {
                return;
            }
        }

        Army army = gameModel.CurrentActiveArmy;
        // The End Turn controls show only while the active army exists and is in its phase.
        bool inPlay = army != null && gameModel.ArmyIsInPhase(army);

        if(GUI.Button(new Rect(OnGUIScaleHack.ScreenWidthHack / 2 - 150, OnGUIScaleHack.ScreenHeightHack - 50, 150, 50),
            "Ancient Ones")) {
            OIDManager.ForceOIDCode(FakePen.FAKE_PEN_DEVICE_NAME, 89504);
        }

        if(GUI.Button(new Rect(0, OnGUIScaleHack.ScreenHeightHack - 50, 100, 50), "Exit")) {
            popupBlocks = true;

            if(gameRoot != null) {
                // The popup is attached to the game root when it is known and to this module
                // otherwise; confirming exits the game, cancelling re-enables drawing.
                gameRoot.AddChild(Popup.CreateMe(Strings.T("Exit Game"), Strings.T("Leave current game?"), () => {
                        SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);
                        GameRoot.ExitGame();
                    }, () => {
                        SoundManager.PlaySound(SoundConstants.SFX_STYLUS_BACK_TAP_00);
                        popupBlocks = false;
                    }, Popup.PopupSize.Small, true));
            } else {
                AddChild(Popup.CreateMe(Strings.T("Exit Game"), Strings.T("Leave current game?"), () => {
                        SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);
                        GameRoot.ExitGame();
                    }, () => {
                        SoundManager.PlaySound(SoundConstants.SFX_STYLUS_BACK_TAP_00);
                        popupBlocks = false;
                    }, Popup.PopupSize.Small, true));
            }
        }

        if(inPlay && gameRoot != null) {

            if(gameModel.WaitingForHandshake()) {
                // GUI.enabled is global Unity GUI state, so it is reset to true after the turn
                // controls to keep later GUI calls enabled.
                GUI.enabled = false;
            }

            GUIStyle style = new GUIStyle();
            style.alignment = TextAnchor.MiddleRight;
            style.normal.textColor = Color.white;

            int myAP = gameModel.GetArmy(gameModel.CurrentArmy).CurrentAP;
            string end = string.Empty;
            // With 3 AP left the label reads "End Turn to Convert 3 AP to Mana "; with 0 AP it is
            // empty.
            if(myAP > 0) {
                end = string.Format("End Turn to Convert {0} AP to Mana ", myAP);
            }

            GUI.Label(new Rect(OnGUIScaleHack.ScreenWidthHack - 100, OnGUIScaleHack.ScreenHeightHack - 80, 100, 30), end,
                style);

            if(GUI.Button(new Rect(OnGUIScaleHack.ScreenWidthHack - 100, OnGUIScaleHack.ScreenHeightHack - 50, 100, 50),
                "End Turn")) {
                OIDManager.ForceOIDCode(FakePen.FAKE_PEN_DEVICE_NAME, 89515);
            }

            GUI.enabled = true;
        }
    }

    public override void HandleMessage(UIMessage coreMessage) {
        // Only unconsumed messages reach the base handler.
        if(!coreMessage.Consumed) {
            base.HandleMessage(coreMessage);
        }
    }

    void HandleControlCardMessage(ControlCardMessage controlCardMessage) {
    }
}
