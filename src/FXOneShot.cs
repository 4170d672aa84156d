using UnityEngine;

public class FXOneShot : MonoBehaviour
{
	[SerializeField] private float duration;
	
	private float time = 0;
	
	// Update is called once per frame
	void Update ()
	{
		// Destroys once accumulated time reaches duration, so a duration of zero removes the
		// object on its first frame.
		if (time >= duration) {
			GameObject.Destroy(this.gameObject);
		}
		time += Time.deltaTime;
	}
}
