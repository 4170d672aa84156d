using GolemArcana;
using NGettext;
using UnityEngine;

public class MapBuilderPopupModuleV7 : UIModule
{
	protected Vector3 clickPoint;

	// Specially named GameObject that contains a UIWidget,
	// all of which we use to determine other stuff.
	[SerializeField] UIWidget rootWidget;

	// Information about most recent Touch registered by the UICamera.
	// We use these stored variables to determine what happens to us,
	// and whether we should consume the touch message to prevent passthrough.
	public Vector3 touchDelta;
	public Vector3 initialTouchPos;
	public Vector3 currentTouchPos;
	public Vector3 bottomLeft;
	public Vector3 topRight;

	public bool touchIsWithinBounds;
	public bool touchOriginatedHere;

	protected MapBuilderZone selectedZone;

	public virtual Vector3 CalculateDisplayPosition (Vector3 clickPoint)
	{
		this.clickPoint = clickPoint;
		return Vector3.zero;
	}

	public void UpdatePopupBounds ()
	{
		// Corners 0 and 2 of an NGUI widget are bottom-left and top-right; both are turned into
		// screen pixels so they compare directly with touch positions.
		Vector3[] corners = rootWidget.worldCorners;
		Vector3 corner1 = corners[0];
		Vector3 corner2 = corners[2];
		bottomLeft = UICamera.currentCamera.WorldToScreenPoint(corner1);
		topRight = UICamera.currentCamera.WorldToScreenPoint(corner2);
	}

	public override void HandleMessage (UIMessage coreMessage)
	{
		if (!coreMessage.Consumed)
		{
			HandleGestureMessage(coreMessage);
		}
		if (!coreMessage.Consumed) {
			base.HandleMessage(coreMessage);
		}
	}

	protected virtual void HandleGestureMessage (UIMessage message)
	{
		UIGestureMessage gestureMessage = message as UIGestureMessage;
		if (gestureMessage == null) {
			return;
		}

		touchDelta = gestureMessage.Delta;
		initialTouchPos = gestureMessage.StartingPosition;
		currentTouchPos = gestureMessage.CurrentPosition;

		// Strict comparisons, so a touch exactly on an edge counts as outside.
		touchOriginatedHere = initialTouchPos.x > bottomLeft.x && initialTouchPos.x < topRight.x &&
			initialTouchPos.y > bottomLeft.y && initialTouchPos.y < topRight.y;
		touchIsWithinBounds = currentTouchPos.x > bottomLeft.x && currentTouchPos.x < topRight.x &&
			currentTouchPos.y > bottomLeft.y && currentTouchPos.y < topRight.y;
		// Both flags are refreshed before the visibility check, so they stay current even while
		// the popup is hidden.
		if (!this.Visible) {
			return;
		}

		// Multi-touch gestures are left unconsumed so they pass through to whatever lies beneath.
		if (Input.touchCount > 1) {
			return;
		}

		if (!touchOriginatedHere) {
			return;
		}

		// Consuming a touch that began inside the popup stops HandleMessage from passing it to the
		// base class.
		message.Consumed = true;
	}

	public virtual void OnClose ()
	{
		/* Empty so inheriters don't have to check for existence beforehand. */
	}

	public virtual void ClosePopup ()
	{
		MapBuilderModuleV7.MapBuilder.MapModule.CloseAllZonePopups();
	}
}
