using UnityEngine;
using ZENVORIA.Logging;

namespace GolemArcana
{
    /// <summary>
    /// Starts a saved game: the save is read, handed to the server manager as the game to load,
    /// and this machine hosts the game for the save's players. A save that can't be read gives
    /// the menu back with a message.
    /// </summary>
    public static class SaveSynchronizer
    {
        private static ILog log = ZENVORIA.Logging.Logger.GetLogger("Save.Synchronizer");

        public static void StartSavedGame(GolemSaveHeader header)
        {
            GolemSaveFile save = SaveManager.LoadGame(header.FileName);
            if (save == null)
            {
                log.Error("Saved game " + header.FileName + " could not be loaded");
                // the caller shows the loading screen: the menu comes back with the load list's message
                BackgroundManager.ShowMainMenuBackground();
                Popup.ShowPopup(UIManager.Instance.Root, Localize.Strings.T("Save File Error"), Localize.Strings.T("File could not be loaded."));
                return;
            }

            ServerManager.loadFromSave = save;
            ServerManager.CreateServer(header.FileName, save.ActiveScenarioID, header.PlayerStates.Length, 0);
            if (!Network.isServer)
            {
                log.Error("Could not host saved game " + header.FileName);
                ServerManager.loadFromSave = null;
                return;
            }
            ServerManager.LaunchGame();
        }
    }
}
