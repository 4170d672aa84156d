using UnityEngine;

/// <summary>
/// A gesture that UIGestures recognised this frame: its type, how far it went (a vector for drags
/// and swipes, an amount in Delta.x for pinches, rotations and taps), where the finger went down and
/// where it is now, and the screen's DPI.
/// </summary>
public class UIGestureMessage : UIMessage
{
	private UIGestures.GestureType gestureType;
	private Vector3 delta;
	private Vector3 startingPosition;
	private Vector3 currentPosition;
	private float dpi;

	public UIGestureMessage(UIGestures.GestureType gestureType, float delta, Vector3 startingPosition, Vector3 currentPosition, float dpi)
		: this(gestureType, new Vector3(delta, 0.0f, 0.0f), startingPosition, currentPosition, dpi)
	{
	}

	public UIGestureMessage(UIGestures.GestureType gestureType, Vector3 delta, Vector3 startingPosition, Vector3 currentPosition, float dpi) : base()
	{
		MessageName = "UIGestureMessage";
		this.gestureType = gestureType;
		this.delta = delta;
		this.startingPosition = startingPosition;
		this.currentPosition = currentPosition;
		this.dpi = dpi;
	}

	public UIGestures.GestureType GestureType { get { return gestureType; } }
	public Vector3 Delta { get { return delta; } }
	public Vector3 StartingPosition { get { return startingPosition; } }
	public Vector3 CurrentPosition { get { return currentPosition; } }
	public float DPI { get { return dpi; } }

	public bool IsDrag { get { return gestureType == UIGestures.GestureType.DRAG; } }
	public bool IsSwipe { get { return gestureType == UIGestures.GestureType.SWIPE; } }
	public bool IsPinch { get { return gestureType == UIGestures.GestureType.PINCH; } }
	public bool IsRotation { get { return gestureType == UIGestures.GestureType.ROTATION; } }
	public bool IsTap { get { return gestureType == UIGestures.GestureType.TAP; } }
}
