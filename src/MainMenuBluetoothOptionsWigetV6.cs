using UnityEngine;

/// <summary>
/// Holds no behaviour; the Unity messages below are empty.
/// </summary>
public class MainMenuBluetoothOptionsWigetV6 : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
