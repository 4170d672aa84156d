using GolemArcana;

/// <summary>
/// A path search handed to Pathing: who moves how far, and where to, and its result once
/// delivered.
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
}
