/*
 * Exposes a prefab assigned in the Inspector through a read-only property.
 */
using UnityEngine;

/// <summary>
/// Simple holding 
/// </summary>
public class UIPrefabReference : MonoBehaviour {


	[SerializeField]
	GameObject prefabReference;


	public GameObject PrefabReference
	{
		get
		{
			return this.prefabReference;
		}
	}
}
