/*
 * The same encounter popup, loaded from a separate fullscreen prefab, with all behavior inherited.
 */
using UnityEngine;

public class EncounterPopupFullscreen : EncounterPopup {

  public static EncounterPopupFullscreen CreateMe() {
    EncounterPopupFullscreen popup = UIModule.GetModuleByType<EncounterPopupFullscreen>( "UIPrefabs/EncounterPopupFullscreen" );
    return popup;
  }
}
