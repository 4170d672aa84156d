using UnityEngine;
using GolemArcana;

//an easy way to call GetGameRoot anywhere in UI code
public static class GetGameRootHelper {
    /// <summary>
    /// Returns null when the module has no manager or the manager's root is not a GameRoot.
    /// </summary>
    public static GameRoot GetGameRoot(this UIModule module) {
        if (module.manager != null && module.manager.Root != null && module.manager.Root as GameRoot != null) {
            return module.manager.Root as GameRoot;
        }
        return null;
    }
}
