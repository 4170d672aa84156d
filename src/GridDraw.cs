using UnityEngine;

/// <summary>
/// The map builder's grid overlay on its camera, and the snapping of world points to that grid.
/// </summary>
public class GridDraw : MonoBehaviour
{
	/// <summary>
	/// The grid corner nearest to the point on the ground plane, for cells of the given size.
	/// </summary>
	public static Vector3 GetNearestGridPosition(Vector3 position, int gridSize)
	{
		float x = Mathf.Round(position.x / gridSize) * gridSize;
		float z = Mathf.Round(position.z / gridSize) * gridSize;
		return new Vector3(x, 0f, z);
	}
}
