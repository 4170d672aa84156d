/*
 * Pulses a region mesh's tint between two colors, driven by a static timer that incrementTimer
 * advances, so all regions share one phase.
 */
using UnityEngine;

public class RegionFlood : MonoBehaviour
{
	public MeshRenderer regionMeshRenderer;
	public MeshFilter regionMeshFilter;
	public Material regionMaterial;
	
	private Color currentColor;
    private Color desiredStartColor;
	private Color desiredEndColor;
	
	private static float maxFadeTime = 1.5f;
	
	private static float currentFadeTime;
	private static int fadeFlip = 1;
	
	private bool shouldPulse;
	
	void Awake()
	{
		// Reading .material makes a per-renderer copy, which OnDestroy destroys.
		regionMaterial = regionMeshRenderer.material;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (shouldPulse) {
			currentColor = Color.Lerp(desiredStartColor, desiredEndColor, currentFadeTime);
			regionMaterial.color = currentColor;
		}
	}
	
	void OnDestroy()
	{
		if (regionMaterial != null) {
			DestroyImmediate(regionMaterial);
		}
		regionMaterial = null;
	}
	
	/// <summary>
	/// The timer bounces between 0 and 1.5. Lerp clamps it to 1, so the end color holds from 1.0 to
	/// 1.5, while the start color shows only at 0.
	/// </summary>
	public static void incrementTimer()
	{
		currentFadeTime += Time.smoothDeltaTime * fadeFlip;
		
		if (currentFadeTime < 0) {
			currentFadeTime = 0;
			fadeFlip *= -1;
		} else if (currentFadeTime > maxFadeTime) {
			currentFadeTime = maxFadeTime;
			fadeFlip *= -1;
		}
	}
	
	public void SetColor(Color startColor, Color endColor)
	{
		desiredStartColor = startColor;
		desiredEndColor = endColor;	
		
		shouldPulse = true;
		
		if (!shouldPulse) {
			currentColor = desiredStartColor;
			regionMaterial.color = currentColor;
		}
	}
}
