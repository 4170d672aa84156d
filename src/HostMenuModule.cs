/*
 * Menu module marked obsolete. Initialize does nothing, and each of its three button callbacks
 * only pools the module, so every button simply closes it.
 */
using UnityEngine;
using System;
using GolemArcana;

[Obsolete]
public class HostMenuModule : UIModule
{
    private static string PREFAB = "UIPrefabs/HostMenuModule";
    public static HostMenuModule CreateMe()
    {
        HostMenuModule retModule = GetModuleByType<HostMenuModule>(PREFAB);
        return retModule;
    }

    public void Initialize(){}
    
    #region Public Button Callbacks

    public void OnHostGolemScenario()
    {
        Pool();
    }

    public void OnHostCustomScenario()
    {
        Pool();
    }

    public void OnCancelClicked()
    {
        Pool();
    }

    #endregion
}
