/// <summary>
/// Carries the parameters of a push so it can be evaluated: the ability, the attacker and target
/// golems, the movement type, the distance, the push behavior, whether the attacker is the owner,
/// and an optional directed region and list of candidate regions. Each value is fixed in the
/// constructor and can afterwards only be read through getters.
/// </summary>
public class EvaluatePushMessage : UIMessage {
	GolemArcana.Ability ability;
	GolemArcana.Golem attacker;
	GolemArcana.Golem target;
	GolemArcana.MovementType movementType;
	int distance;
	GolemArcana.PushBehavior pushBehavior;
	bool isAttackerOwner;
	Region directedRegion;
	System.Collections.Generic.List<Region> validRegions;

	/// <summary>
	/// The directed region and the valid region list default to null, so readers have to treat null
	/// as "not supplied".
	/// </summary>
	public EvaluatePushMessage(GolemArcana.Ability ability, GolemArcana.Golem attacker, GolemArcana.Golem target, GolemArcana.MovementType movementType, int distance, GolemArcana.PushBehavior pushBehavior,  
								bool isAttackerOwner, Region directedRegion=null, System.Collections.Generic.List<Region> validRegions=null) {
		this.MessageName = "EvaluatePushMessage";
		this.ability = ability;
		this.attacker = attacker;
		this.target = target;
		this.movementType = movementType;
		this.distance = distance;
		this.pushBehavior = pushBehavior;
		this.isAttackerOwner = isAttackerOwner;
		this.directedRegion = directedRegion;
		this.validRegions = validRegions;
	}

	public GolemArcana.Ability Ability { get { return this.ability; } }
	public GolemArcana.Golem Attacker { get { return this.attacker; } }
	public GolemArcana.Golem Target { get { return this.target; } }
	public GolemArcana.MovementType MovementType { get { return this.movementType; } }
	public int Distance { get { return this.distance; } }
	public GolemArcana.PushBehavior PushBehavior { get { return this.pushBehavior; } }
	public bool IsAttackerOwner { get { return this.isAttackerOwner; } }
	public Region DirectedRegion { get { return this.directedRegion; } }
	/// <summary>
	/// Returns the stored list itself rather than a copy, so changes made through it are seen by
	/// every holder of this message.
	/// </summary>
	public System.Collections.Generic.List<Region> ValidRegions { get { return this.validRegions; } }
}
