/*
 * Declares an Ability subtype built for a Knight, adding nothing to the base.
 */
using System;

namespace GolemArcana
{
	[Serializable]
	public class ManaGatherAbility : Ability
	{
		public ManaGatherAbility(Knight knight) : base(knight)
		{
		}
	}
}
