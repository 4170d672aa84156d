using UnityEngine;

/// <summary>
/// Draws the immediate-mode GUI at one size on every screen: GUI.matrix scales a virtual screen of
/// REFERENCE_HEIGHT rows, with the real screen's aspect, to the real screen.
/// </summary>
public static class OnGUIScaleHack
{
	private const float REFERENCE_HEIGHT = 768f;

	private static float Scale
	{
		get { return Screen.height / REFERENCE_HEIGHT; }
	}

	public static float ScreenWidthHack
	{
		get { return Screen.width / Scale; }
	}

	public static float ScreenHeightHack
	{
		get { return REFERENCE_HEIGHT; }
	}

	public static void ScaleGUIMatrix()
	{
		GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(Scale, Scale, 1f));
	}
}
