using GolemArcana;

/// <summary>
/// A path search handed to Pathing: who moves how far, and where to, and its result once
/// delivered. A cancelled request delivers nothing.
/// </summary>
public class PathingRequest
{
	public Pathing.PathCompleteDelegate callback;
	public Golem golem;
	public MovementType movementType;
	public int moveActions;
	public int manualDistance;
	public bool canDiagonal;
	public Region goalRegion;
	public bool ignoreCanFit;

	public PathResult Result { get; set; }
	public bool IsDone { get; set; }
	public bool IsCancelled { get; private set; }

	public void Cancel()
	{
		IsCancelled = true;
	}
}
