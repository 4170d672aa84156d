using UnityEngine;
using System;

// this class simply notifies a function that the object on which it's attached is being destroyed
public class DestructionNotification : MonoBehaviour {
	private Action<GameObject> destructionCallback;
	public void SetDestructionCallback(Action<GameObject> callback) {
		this.destructionCallback = callback;
	}
	
	/// <summary>
	/// Runs on any destroy, including scene unload; the callback is cleared afterwards so it can't
	/// fire twice.
	/// </summary>
	private void OnDestroy() {
		if (destructionCallback != null)
			destructionCallback(this.gameObject);
		
		destructionCallback = null;
	}
}
