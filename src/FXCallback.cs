using UnityEngine;

//executes a callback after a certain amount of time
//be sure to set it up to run the callback before the FX animation is completed, so that the controlling code can take over
//before the game object disappears
public class FXCallback : MonoBehaviour
{
    /// <summary>
    /// Fires repeatedly: once time reaches duration the callback runs every frame until it is
    /// replaced with null.
    /// </summary>
    public delegate void Callback();

	[SerializeField] private float duration;
	
	private float time = 0;
	private Callback callback = null;
	
	// Update is called once per frame
	void Update ()
	{
		// The check runs before time advances, so a duration of zero fires on the first frame.
		if (time >= duration && callback != null) {
			callback();
		}
		time += Time.deltaTime;
	}
	
	public void SetDuration(float duration) {
		this.duration = duration;
	}
	
	public void SetCallback(Callback callback) {
		this.callback = callback;
	}
}
