/// <summary>
/// Carries the ability, the target golem, the region cover and the owner flag needed to evaluate a
/// teleport; all four are set once in the constructor and are read-only afterwards.
/// </summary>
public class EvaluateTeleportMessage : UIMessage {
	GolemArcana.Ability ability;
	GolemArcana.Golem target;
	GolemArcana.RegionCover regionCover;
	bool isAttackerOwner;

	public EvaluateTeleportMessage(GolemArcana.Ability ability, GolemArcana.Golem target, GolemArcana.RegionCover regionCover,
		bool isAttackerOwner) {
		// Names the message kind with the class name string, in the same way as the push message.
		this.MessageName = "EvaluateTeleportMessage";
		this.ability = ability;
		this.target = target;
		this.regionCover = regionCover;
		this.isAttackerOwner = isAttackerOwner;
	}

	public GolemArcana.Ability Ability { get { return this.ability; }}
	public GolemArcana.Golem Target { get { return this.target;}}
	public GolemArcana.RegionCover RegionCover { get { return this.regionCover; }}
	public bool IsAttackerOwner { get { return this.isAttackerOwner; }}
}
