/*
 * Turns a melee attack into a charge. SetChargeData stores the melee ability and the start and end
 * regions, and copies the melee ability's owner, costs, cooldowns and stats onto this ability.
 * Once that data is set, CalculateCost charges one movement step. Start runs the melee ability
 * once as a coroutine on the game model, using new targeting info copied from the current targets.
 * Continue returns true, and Resume invokes a ChargeAction with the attacker, the melee ability
 * and both regions.
 */
using UnityEngine;
using ActionEngine;

namespace GolemArcana{

	[System.Serializable]
	public class ChargeAbility : Ability
	{

		/// <summary>
		/// Null when the owner is not a Golem; CalculateCost and ChargeCooldown read through this
		/// reference.
		/// </summary>
		private Golem attacker;

		// this is the ability that's actually set to us for execution.
		private Ability meleeAbility;
		public Ability moveAbility;

		// set this data, then start.  if any of them is null, charge should not continue.
		public Region startRegion, endRegion;

		[System.NonSerialized]
		private GameModel gameModel;
		/// <summary>
		/// True only after SetChargeData received a non-null melee ability and both regions.
		/// </summary>
		private bool chargeDataSet;
		/// <summary>
		/// Guards Start so that the melee ability runs at most once per SetChargeData call.
		/// </summary>
		private bool meleeAbilityDone;

		public ChargeAbility(ICombatParticipant owner)
			: base(owner)
		{

			attacker = owner as Golem;
			chargeDataSet = false;
			this.accuracyBonus = new Statistic<int>(0);
			this.name = "Charge";
			this.uiRep = new UIRep(name, "Charge Icon", "Charge Description", "Charge Tooltip", null);

		}


		public Ability MeleeAbility
		{
			get { return this.meleeAbility;} 
		  // Assigning through this setter is what copies the melee ability's values; writing the
		  // field directly would skip that copy.
		  private set {
              meleeAbility = value;
				CloneMeleeAbilityValues();
			}
		}

		public void SetChargeData(Ability meleeAbility, Region startRegion, Region endRegion){
			this.MeleeAbility = meleeAbility; // this triggers a clone of owner etc
			this.startRegion = startRegion;
			this.endRegion = endRegion;
			this.meleeAbilityDone = false;
			// Captures the model current at setup; the later coroutine and cooldown steps use this
			// one.
			this.gameModel = GameModelAccessors.Model;
			this.chargeDataSet = (meleeAbility != null && startRegion != null && endRegion != null);
		}


		public override Cost CalculateCost(int activationOffset)
		{
			if (!chargeDataSet) {
				log.Error("Trying to get Charge cost before setting relevant info!");
				// Without charge data, returns a placeholder cost of 999 in each of the three
				// slots.
				return new Cost(999, 999, 999);
			}

			// The cost is one step of the golem's first movement type. It goes in the first Cost
			// slot, and the other two are zero.
			int movement = attacker.GetMovementCost(attacker.GetGolemMovementType(0), 1);
			return new Cost(movement, 0, 0); 

		}


		public override void Start(ActionInvocation ai)
		{

			TargetingInfo targetInfo = GameModelAccessors.TargetInfo;

			// These checks only log; Start carries on even when data is missing.
			if (!chargeDataSet)
			{
				log.Error("Charge started without all it's data set correctly!");
			}

			if (endRegion == null)
			{
				log.Warn("Getting A NULL Region!");
			}

			if (targetInfo.ActiveGolem != (Parent as Golem))
			{
				log.Warn("The golem from targeting info should be this golem! ...");
			}

			if (!this.meleeAbilityDone)
			{
				this.meleeAbilityDone = true;
				log.Info(this.Name + " invoking melee ability: " + this.MeleeAbility.Name);
				// copy targets to the new targeting info struct for the thing
				// cuz we still want to refund the cost etc.
				TargetingInfo referenceTargetInfo = GameModelAccessors.TargetInfo;
				// The new targeting info reuses the current primary die roll, so the melee ability
				// resolves against the same roll.
				TargetingInfo meleeTargetInfo = new TargetingInfo(gameModel, this.MeleeAbility, referenceTargetInfo.primaryDieRoll);
				for (int i = 0; i < referenceTargetInfo.Targets.Count; i++)
				{
					TargetingInfo.TargetInfo target = referenceTargetInfo.Targets[i];
					meleeTargetInfo.SetTarget(target.target, false);
				}
				// this circumvents cooldowns and costs, but allows us to piggyback
				// off normal attack behavior, with the one exception of DamageBonus
				// done as in Harness as our MAIN COROUTINE from the GameModel.
				ai.Yield(gameModel.StartCoroutine(gameModel.EvaluateActiveAbility(meleeTargetInfo, false, false)));
			}

		}

		public override void Continue(ActionInvocation ai, object result)
		{

			// Ends the invocation with true, whatever the result.
			ai.Return(true);

		}


		public override void Resume(ActionInvocation ai)
		{
			log.Info(this.Name + " Complete!");

			// Hands off to a ChargeAction built from the stored attacker, melee ability and
			// regions.
			ai.Invoke(new ChargeAction(this, this.attacker, this.MeleeAbility, startRegion, endRegion));

		}

		/// <summary>
		/// Copies to-hit and damage history by index from the model's last targeting info into the
		/// current one, so the last info needs at least as many targets.
		/// </summary>
		private void ChargeCooldown()
		{
			TargetingInfo movementInfo = this.gameModel.lastTargetInfo;
			TargetingInfo targetInfo = GameModelAccessors.TargetInfo;
			for (int i = 0; i < targetInfo.Targets.Count; i++)
			{
				targetInfo.Targets[i].toHitHistory = movementInfo.Targets[i].toHitHistory;
				targetInfo.Targets[i].damageHistory = movementInfo.Targets[i].damageHistory;
			}

			if (this.MeleeAbility == null)
			{
				log.Warn("meleeability was null! Grabbing from meleeTargetInfo");
				// Falls back to the last evaluated ability. Because this goes through the setter,
				// that ability's values are copied again.
				this.MeleeAbility = movementInfo.ActiveAbility;
			}
			targetInfo.outcomeStrings.Add("\nMelee Ability Performed: \n" + movementInfo.DebugResultString());

			int dieRoll = targetInfo.primaryDieRoll;
			// A critical miss adds 2 to the queued cooldown unless the ability is AutoHit. For
			// example, a cooldown of 3 with no current cooldown queues 5.
			int extraTime = (Rules.CheckRolledCriticalMiss(dieRoll) && !AutoHit) ? 2 : 0;
			// A super-critical hit without AutoHit skips all the movement bookkeeping below.
			bool wasntSuperCrit = AutoHit || !Rules.CheckRolledSuperCriticalHit(null, dieRoll);

			GolemMovement move = attacker.GetGolemMovement(0);
			if (move.MoveType != MovementType.MovementType_None && wasntSuperCrit)
			{
				move.IncrementActivationCount();
				move.IncrementTimesUsedThisRound();
				// A movement that is already cooling down gets only 1 more turn, plus any miss
				// penalty; otherwise its full cooldown is queued. Either way the queued amount is
				// then applied and cleared.
				if (move.currentCooldown.Current > 0)
				{
					move.QueueCooldownModification(1 + extraTime);
				}
				else
				{
					move.QueueCooldownModification(move.cooldown.Current + extraTime);
				}
				move.ApplyCachedCooldown();
				move.ClearCachedCooldown();
			}
		}


		private void CloneMeleeAbilityValues(){

			// A null melee ability leaves the previously copied values in place.
			if (this.meleeAbility == null) {
				return;
			}
			this.Owner = this.meleeAbility.Owner;
			this.cost = this.meleeAbility.cost;
			this.costAlt = this.meleeAbility.costAlt;
			this.costBonus = this.meleeAbility.costBonus;
			this.APCostBonus = this.meleeAbility.APCostBonus;
			this.HPCostBonus = this.meleeAbility.HPCostBonus;
			this.ManaCostBonus = this.meleeAbility.ManaCostBonus;
			this.activationCount = this.meleeAbility.activationCount;
			this.accuracyBonus = this.meleeAbility.accuracyBonus;
			this.range = this.meleeAbility.range;
			this.targetType = this.meleeAbility.targetType;
			this.abilityKeyword = this.meleeAbility.abilityKeyword;
			this.affectedType = this.meleeAbility.affectedType;
			this.cooldown = this.meleeAbility.cooldown;
			this.currentCooldown = this.meleeAbility.currentCooldown;
            this.IgnoreCooldownCosts = this.meleeAbility.IgnoreCooldownCosts;
			this.assumedBaseDamage = this.meleeAbility.AssumedBaseDamage;
			this.statTracker = this.meleeAbility.StatTracker;
			this.statusFlags = this.meleeAbility.GetStatisticStatusFlags();
			this.damageBonus = this.meleeAbility.damageBonus;
			this.damageMod = this.meleeAbility.damageMod;
			this.TimesUsedThisRound = this.meleeAbility.TimesUsedThisRound;
			this.UsesPerRound = this.meleeAbility.UsesPerRound;
			// uiRep is built anew with the copy constructor instead of being assigned directly.
			this.uiRep = new UIRep(this.meleeAbility.uiRep);
			// For example, a melee ability named "Slam" gives the name "Charge (Slam)".
			this.Name = "Charge (" + this.meleeAbility.Name + ")";
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
