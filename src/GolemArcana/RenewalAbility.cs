/*
 * Ability that renews a knight's golem. Loading from JSON adds that golem's renewal mana cost to
 * the configured cost, and Start checks the targeted golem and renews it by 1 before running the
 * base ability.
 */
using System;
using System.Collections;

using ActionEngine;

namespace GolemArcana
{
	[Serializable]
    public class RenewalAbility : Ability
    {
        public RenewalAbility(Knight knight)
			: base(knight)
		{}
		
		public override void FromJSON(ActionEnvironment environment, Hashtable json)
		{
			base.FromJSON(environment, json);
			Knight knight = Owner as Knight;
			// Only the mana cost grows; the AP and HP costs stay as loaded.
			cost = new Cost(cost.apCost.Current, cost.hpCost.Current, 
				cost.manaCost.Current + Rules.GetGolemRenewalManaCost(knight.Golem));
		}
		
		public override void Start(ActionInvocation invocation)
		{
			TargetingInfo info = GameModelAccessors.TargetInfo;
			
			Golem target = info.TargetGolem;
			
			if (target == null) {
				log.Error("Targeted Golem Is Null!");
				invocation.Return(null);
				return;
			}
			
			if (!Rules.CanRenew(this, target)) {
				log.Error("Golem Can't Actually Be Renewed!");
				invocation.Return(null);
				return;
			}
			
			target.Renew(1);
            
			base.Start(invocation);
		}
    }
}
