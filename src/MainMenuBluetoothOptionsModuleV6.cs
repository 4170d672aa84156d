/*
 * Declares four serialized labels and a factory that fetches this module by type with no prefab
 * name.
 */
using UnityEngine;

public class MainMenuBluetoothOptionsModuleV6 : UIModule
{
	[SerializeField]UILabel scanningStatus, penStatus, nameBox, penList;
	
	public static MainMenuBluetoothOptionsModuleV6 CreateMe()
	{
		MainMenuBluetoothOptionsModuleV6 module = UIModule.GetModuleByType<MainMenuBluetoothOptionsModuleV6>(null);
		
		return module;
	}

}
