/*
 * Zero-cost ability that has a golem obliterate at a target region. Start takes the region from
 * the current targeting info and invokes a ColossusObliterateAction with the move ability, or
 * returns false if there is no region. Continue then runs moveAbility once as a coroutine on the
 * golem's game model, with targets copied from the current targeting info. Resume clears the flag
 * and returns true.
 */
using UnityEngine;
using ActionEngine;


namespace GolemArcana
{
	/* 
	 * ColossusObliterateAbility - Perform a Movement Action on a Colossus
	 */

	[System.Serializable]
	public class ColossusObliterateAbility : Ability
	{

		private Golem colossus;

		// this is the ability that's actually set to us for execution.
		public Ability moveAbility;

		private Region targetRegion;
		private ColossusObliterateAction obliterateAction;
		[System.NonSerialized]
		private GameModel gameModel;
		private bool moveDone;


		public ColossusObliterateAbility(ICombatParticipant owner)
			: base(owner)
		{

			this.cost = new Cost(0, 0, 0);
			this.colossus = owner as Golem;
			// The owner must be a Golem, because the model is read through the cast reference.
			this.gameModel = colossus.ActiveModel;
			this.targetType = AbilityTargetAffiliationType.AbilityTargetAffiliationType_All;
            this.affectedType = new Statistic<AbilityAffectedType>(AbilityAffectedType.AbilityAffectedType_Region);
			this.name = "Obliterate Obstructions";
			this.uiRep = new UIRep(name, "Obliterate Icon", "Obliterate Description", "Obliterate Tooltip", null);

		}

		public void SetDisplacementMode(bool isDisplacement)
		{
			// Only a GolemMovement takes the flag. A null moveAbility is ignored, and any other
			// type logs an error.
			if (this.moveAbility != null)
			{
				GolemMovement golemMovement = this.moveAbility as GolemMovement;
				if (golemMovement == null)
				{
					log.Error(string.Format("Attempting to set Displacement Mode {0}, but ability is not movement {1}",
						isDisplacement, this.moveAbility.GetType().Name));
					return;
				}
				golemMovement.isDisplacement = isDisplacement;
			}
		}

		public override Cost CalculateCost(int activationOffset)
		{
			return this.cost;
		}


		public override void Start(ActionInvocation ai)
		{

			TargetingInfo targetInfo = GameModelAccessors.TargetInfo;
			// Reset on every use, so Continue evaluates the move once per use.
			this.moveDone = false;
			this.targetRegion = targetInfo.TargetRegion;

			if (targetRegion == null)
			{
				log.Warn("Getting A NULL Region!");
				// With no region, the invocation ends with false and no action is invoked.
				ai.Return(false);
				return;
			}

			if (targetInfo.ActiveGolem != (Parent as Golem))
			{
				log.Warn("The golem from targeting info should be this golem! ...");
			}

			ai.Invoke(new ColossusObliterateAction(colossus, moveAbility, targetRegion));

		}


		public override void Continue(ActionInvocation ai, object result)
		{

			// Continue may be called more than once; only the first call after Start evaluates the
			// move.
			if (!moveDone)
			{
				moveDone = true;
				log.Info(this.Name + " invoking move ability: " + this.moveAbility.Name);
				// copy targets to the new targeting info struct for the thing
				// cuz we still want to refund the cost etc.
				TargetingInfo referenceTargetInfo = GameModelAccessors.TargetInfo;
				// The new targeting info reuses the current primary die roll for the move.
				TargetingInfo moveTargetInfo = new TargetingInfo(gameModel, this.moveAbility, referenceTargetInfo.primaryDieRoll);
				for (int i = 0; i < referenceTargetInfo.Targets.Count; i++)
				{
					TargetingInfo.TargetInfo target = referenceTargetInfo.Targets[i];
					moveTargetInfo.SetTarget(target.target, false);
				}
				ai.Yield(gameModel.StartCoroutine(gameModel.EvaluateActiveAbility(moveTargetInfo, false, this.IgnoreCooldownCosts)));
			}
		}



		public override void Resume(ActionInvocation ai)
		{
			log.Info(this.Name + " Complete!");
			// Cleared here as well, so the next use starts with the move not yet done.
			this.moveDone = false;
			ai.Return(true);
		}

		/// <summary>
		/// Records one use of moveAbility. It logs the last result, increments the usage counts,
		/// queues 1 if the move is already cooling down or its full cooldown otherwise, then
		/// applies and clears the queued amount. For example, a cooldown of 2 with none current
		/// queues 2.
		/// </summary>
		private void MoveCooldown()
		{
			TargetingInfo movementInfo = this.gameModel.lastTargetInfo;
			TargetingInfo targetInfo = GameModelAccessors.TargetInfo;

			if (this.moveAbility == null)
			{
				log.Warn("moveAbility was null! Grabbing from moveTargetInfo");
				// Falls back to the last evaluated ability when none is set.
				this.moveAbility = movementInfo.ActiveAbility;
			}
			targetInfo.outcomeStrings.Add("\nMove Ability Performed: \n" + movementInfo.DebugResultString());
			this.moveAbility.IncrementActivationCount();
			this.moveAbility.IncrementTimesUsedThisRound();
			if (moveAbility.currentCooldown.Current > 0)
			{
				this.moveAbility.QueueCooldownModification(1);
			}
			else
			{
				this.moveAbility.QueueCooldownModification(this.moveAbility.cooldown.Current);
			}
			this.moveAbility.ApplyCachedCooldown();
			this.moveAbility.ClearCachedCooldown();
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
