using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The board camera that FocusCameraManagerV5 drives. It orbits the middle of its focus points
/// (golems it follows and fixed positions) at a distance (the zoom), turned about the vertical axis
/// (the rotation) and looking down at an angle, or straight down when overhead. It glides to each
/// new setting over a few frames; IsMoving tells whether it is still on its way. Pinches zoom,
/// rotation gestures turn it and drags pan it across the board.
/// </summary>
public class FocusCameraV5 : MonoBehaviour
{
	public const float DEFAULT_ZOOM = 2300f;
	public const float DEFAULT_ROTATION_Y = 0f;
	public const float DEFAULT_TRANS_X = 0f;
	public const float DEFAULT_TRANS_Y = 0f;
	public const float DEFAULT_MIN_ZOOM = 800f;
	public const float DEFAULT_MAX_ZOOM = 3800f;

	/// <summary>
	/// The zoom range of every focus camera; the map builder widens it while it is open.
	/// </summary>
	public static float MIN_ZOOM = DEFAULT_MIN_ZOOM;
	public static float MAX_ZOOM = DEFAULT_MAX_ZOOM;

	/// <summary>
	/// Positions closer than this count as the same focus point.
	/// </summary>
	private const float SIMILAR_DISTANCE = 1f;
	private const float ANGLED_PITCH = 55f;
	private const float OVERHEAD_PITCH = 90f;
	/// <summary>
	/// An offset view shows the focus in the right part of the screen, clear of the side panels:
	/// the look-at point moves this share of the view width to the left.
	/// </summary>
	private const float OFFSET_SHARE = 0.2f;
	/// <summary>
	/// How quickly the camera closes on its target, per second.
	/// </summary>
	private const float GLIDE_RATE = 6f;
	private const float PINCH_ZOOM_RATE = 4f;
	/// <summary>
	/// Past the farthest zoom (the map builder's 4500) and the board behind the focus.
	/// </summary>
	private const float FAR_CLIP = 10000f;

	public Camera thisCamera;
	public Transform thisTransform;

	/// <summary>
	/// Shifts the view across the screen, as shares of its width (x) and height (y).
	/// </summary>
	public float projTransX = DEFAULT_TRANS_X;
	public float projTransY = DEFAULT_TRANS_Y;

	private List<AbstractActor> focusActors = new List<AbstractActor>();
	private List<Vector3> focusPositions = new List<Vector3>();
	private Vector3 pan = Vector3.zero;

	private Vector3 focus = Vector3.zero;
	private float zoom = DEFAULT_ZOOM;
	private float rotation = DEFAULT_ROTATION_Y;
	private float pitch = ANGLED_PITCH;

	private float targetZoom = DEFAULT_ZOOM;
	private float targetRotation = DEFAULT_ROTATION_Y;
	private bool overhead = false;
	private bool offset = false;
	private bool fixedRotation = false;
	/// <summary>
	/// A zoom range pinned by SetZoomLevel; -1 uses MIN_ZOOM and MAX_ZOOM.
	/// </summary>
	private float pinnedMinZoom = -1f;
	private float pinnedMaxZoom = -1f;
	private bool moving = false;

	public bool IsMoving { get { return moving; } }

	public static bool PositionsSimilar(Vector3 a, Vector3 b)
	{
		return (a - b).sqrMagnitude < SIMILAR_DISTANCE * SIMILAR_DISTANCE;
	}

	void Awake()
	{
		thisTransform = transform;
		thisCamera = GetComponent<Camera>();
		// the board is seen, and picked, from as far as the zoom goes
		if (thisCamera != null)
		{
			thisCamera.farClipPlane = FAR_CLIP;
		}
		PlaceCamera();
	}

	#region Focus points
	public void AddFocusPoint(AbstractActor actor)
	{
		if (actor != null && !focusActors.Contains(actor))
		{
			focusActors.Add(actor);
		}
	}

	public void AddFocusPoint(Vector3 position)
	{
		for (int i = 0; i < focusPositions.Count; i++)
		{
			if (PositionsSimilar(focusPositions[i], position))
			{
				return;
			}
		}
		focusPositions.Add(position);
	}

	public void RemoveFocusPoint(AbstractActor actor)
	{
		focusActors.Remove(actor);
	}

	/// <summary>
	/// Also drops any panning, so the next points are looked at straight on.
	/// </summary>
	public void ClearFocusPoints()
	{
		focusActors.Clear();
		focusPositions.Clear();
		pan = Vector3.zero;
	}

	/// <summary>
	/// The middle of the focus points (golems at their place on the board) plus the panning; the
	/// current focus when there are no points.
	/// </summary>
	private Vector3 TargetFocus()
	{
		Vector3 sum = Vector3.zero;
		int count = 0;
		for (int i = 0; i < focusActors.Count; i++)
		{
			GameRepresentation rep = focusActors[i].GameRep;
			if (rep != null && rep.thisTransform != null)
			{
				sum += rep.thisTransform.position;
				count++;
			}
		}
		for (int i = 0; i < focusPositions.Count; i++)
		{
			sum += focusPositions[i];
			count++;
		}
		if (count == 0)
		{
			return focus;
		}
		return sum / count + pan;
	}
	#endregion

	#region Settings
	/// <summary>
	/// Zooms to the distance, kept within the range min to max when they are given (not -1), else
	/// within MIN_ZOOM to MAX_ZOOM. A range given here stays until the next call.
	/// </summary>
	public void SetZoomLevel(float zoomLevel, float min = -1f, float max = -1f)
	{
		pinnedMinZoom = min;
		pinnedMaxZoom = max;
		targetZoom = ClampZoom(zoomLevel);
	}

	public float GetZoomLevel()
	{
		return targetZoom;
	}

	private float ClampZoom(float zoomLevel)
	{
		float min = pinnedMinZoom >= 0f ? pinnedMinZoom : MIN_ZOOM;
		float max = pinnedMaxZoom >= 0f ? pinnedMaxZoom : MAX_ZOOM;
		return Mathf.Clamp(zoomLevel, min, Mathf.Max(min, max));
	}

	/// <summary>
	/// Turns to the angle about the vertical axis, in degrees from 0 to 360.
	/// </summary>
	public void SetRotation(float degrees)
	{
		targetRotation = Mathf.Repeat(degrees, 360f);
	}

	public float GetRotation()
	{
		return targetRotation;
	}

	/// <summary>
	/// While fixed, rotation gestures do not turn the camera.
	/// </summary>
	public void FixedRotation(bool value)
	{
		fixedRotation = value;
	}

	public void IsOverhead(bool value)
	{
		overhead = value;
	}

	public void IsOffset(bool value)
	{
		offset = value;
	}
	#endregion

	/// <summary>
	/// A pinch zooms in as the fingers spread, a rotation gesture turns the camera by its angle,
	/// and a drag pans the board along with the finger.
	/// </summary>
	public void HandleGestureMessage(UIGestureMessage message)
	{
		if (message.IsPinch)
		{
			targetZoom = ClampZoom(targetZoom - message.Delta.x * PINCH_ZOOM_RATE);
		}
		else if (message.IsRotation)
		{
			if (!fixedRotation)
			{
				SetRotation(targetRotation + message.Delta.x);
			}
		}
		else if (message.IsDrag)
		{
			// A drag across the whole screen height moves the board by about the zoom distance.
			float unitsPerPixel = zoom / Mathf.Max(1f, Screen.height);
			Quaternion yaw = Quaternion.Euler(0f, rotation, 0f);
			Vector3 right = yaw * Vector3.right;
			Vector3 forward = yaw * Vector3.forward;
			pan -= (right * message.Delta.x + forward * message.Delta.y) * unitsPerPixel;
		}
	}

	/// <summary>
	/// Glides towards the target focus, zoom, rotation and pitch, then places the camera.
	/// </summary>
	void LateUpdate()
	{
		Vector3 targetFocus = TargetFocus();
		float targetPitch = overhead ? OVERHEAD_PITCH : ANGLED_PITCH;
		float t = 1f - Mathf.Exp(-GLIDE_RATE * Time.deltaTime);

		focus = Vector3.Lerp(focus, targetFocus, t);
		zoom = Mathf.Lerp(zoom, targetZoom, t);
		rotation = Mathf.LerpAngle(rotation, targetRotation, t);
		pitch = Mathf.Lerp(pitch, targetPitch, t);

		bool arrived = PositionsSimilar(focus, targetFocus)
			&& Mathf.Abs(zoom - targetZoom) < SIMILAR_DISTANCE
			&& Mathf.Abs(Mathf.DeltaAngle(rotation, targetRotation)) < 0.1f
			&& Mathf.Abs(pitch - targetPitch) < 0.1f;
		if (arrived)
		{
			focus = targetFocus;
			zoom = targetZoom;
			rotation = targetRotation;
			pitch = targetPitch;
		}
		moving = !arrived;

		PlaceCamera();
	}

	/// <summary>
	/// Puts the camera zoom away from the look-at point, at the current rotation and pitch. The
	/// look-at point is the focus, moved by the view shift and the offset.
	/// </summary>
	private void PlaceCamera()
	{
		Quaternion orientation = Quaternion.Euler(pitch, rotation, 0f);
		float fieldOfView = thisCamera != null ? thisCamera.fieldOfView : 60f;
		float aspect = thisCamera != null && thisCamera.aspect > 0f ? thisCamera.aspect : 1f;
		float viewHeight = 2f * zoom * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
		float viewWidth = viewHeight * aspect;

		float shiftX = projTransX + (offset ? -OFFSET_SHARE : 0f);
		Vector3 lookAt = focus + orientation * new Vector3(shiftX * viewWidth, projTransY * viewHeight, 0f);

		thisTransform.rotation = orientation;
		thisTransform.position = lookAt - orientation * Vector3.forward * zoom;
	}
}
