using UnityEngine;

public class DestroyAfterTime : MonoBehaviour
{
	public float killTime;
	
	// Use this for initialization
	void Start ()
	{
		// The delay counts from Start, not from when killTime was set.
		Destroy(gameObject, killTime);
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
}
