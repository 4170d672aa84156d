// Stands in for the NGUI UI toolkit: the camera that sends touches and clicks to UI objects. With no device
// attached nothing is hovered or hit; a click given to an object is delivered as the OnClick message.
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

	/// <summary>
	/// The object under the pointer: none, as there is no pointer.
	/// </summary>
	public static GameObject hoveredObject;

	public Camera cachedCamera {
		get { return GetComponent<Camera>(); }
	}

	void OnEnable() {
		list.Add( this );
		if( currentCamera == null ) {
			currentCamera = cachedCamera;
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
		currentCamera = cachedCamera;
		hoveredObject = null;
		lastHit = new RaycastHit();
	}

	/// <summary>
	/// Sends the event to every component of the object that handles it.
	/// </summary>
	public static void Notify( GameObject go, string funcName, object obj ) {
		if( go != null && go.activeInHierarchy ) {
			go.SendMessage( funcName, obj, SendMessageOptions.DontRequireReceiver );
		}
	}
}
