/*
 * Base scene component linked to an AbstractActor; Awake caches the transform and GameObject so
 * SetActive and callers can use them without lookups.
 */
using UnityEngine;

public class GameRepresentation : MonoBehaviour {

	[System.NonSerialized]
	public AbstractActor parentActor;
	
	public Transform thisTransform;
	public GameObject thisGameObject;
	public Renderer myRenderer;

	protected virtual void Awake() {
		this.thisTransform = this.transform;
		this.thisGameObject = this.gameObject;
	}
	
	public void SetActive(bool isActive){
		this.thisGameObject.SetActive(isActive);
	}
}
