/*
 * Floating text label that rises every frame, can be recolored, and after a fixed lifetime calls
 * an optional death callback and destroys its GameObject. When the billboard has a camera, the
 * rise speed is scaled by the label's distance from the camera plane and by the billboard's
 * objectScale.
 */
using UnityEngine;

public class Floatie3D : MonoBehaviour {
  
	public delegate void OnDeath();

	const float lifetime = 5.0f;
	const float velocity = 10.0f;

	public GameObject thisGameObject;

	[SerializeField]
	TextMesh textMesh;
	[SerializeField]
	Billboard billboard;

	OnDeath onDeath;

	float time;
	
	public void SetData(string text, OnDeath onDeath = null)
    {
        textMesh.text = text;
		this.onDeath = onDeath;
	}

	public void SetData(string text, Color color, OnDeath onDeath = null)
	{
		
		textMesh.text = text;
		textMesh.color = color;
		this.onDeath = onDeath;
	}

    void LateUpdate () {

		if (time >= lifetime) {
			if (this.onDeath != null)
			{
				this.onDeath();
			}
			// Destroy is deferred to the end of the frame, so the translate below still runs on
			// the frame the lifetime runs out.
			Destroy (gameObject);
		}

		if (billboard.billboardCam != null) {
            
            Transform cam = billboard.billboardCam.transform; 
            Plane camPlane = new Plane(cam.forward, cam.position);
            float distance = camPlane.GetDistanceToPoint(transform.position);

            // Scaling by the distance offsets perspective shrinking, so the rise looks about the
            // same on screen. For example, at distance 20 with objectScale 0.05 the factor is 1,
            // giving the same 10 units per second as the branch below.
            transform.Translate (0f, Time.deltaTime * velocity * distance * billboard.objectScale, 0f);
		} else { 
			transform.Translate (0f, Time.deltaTime * velocity, 0f);
		}

		time += Time.deltaTime;

	}


}
