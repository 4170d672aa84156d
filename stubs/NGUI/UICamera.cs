// Stands in for the NGUI UI toolkit: the camera that sends touches and clicks to UI objects. With no device
// attached nothing is hovered or hit.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour {
	private static List<UICamera> list = new List<UICamera>();

	/// <summary>
	/// The camera that processed the latest events.
	/// </summary>
	public static Camera currentCamera;

	/// <summary>
	/// What the latest touch hit; nothing, as there are no touches.
	/// </summary>
	public static RaycastHit lastHit;

	void OnEnable() {
		list.Add( this );
		if( currentCamera == null ) {
			currentCamera = GetComponent<Camera>();
		}
	}

	void OnDisable() {
		list.Remove( this );
	}

	/// <summary>
	/// The first enabled UI camera processes the frame's events, and so becomes the current camera.
	/// </summary>
	void Update() {
		if( list.Count == 0 || list[0] != this ) {
			return;
		}
		currentCamera = GetComponent<Camera>();
		lastHit = new RaycastHit();
	}
}
