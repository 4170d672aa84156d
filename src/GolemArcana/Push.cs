/*
 * Pushes one golem, or every golem in a region, a fixed or computed number of regions by queuing
 * push requests on the game model. FromJSON stores an action that yields the target, plus either a
 * fixed distance or an action that yields it. Start invokes the target action; Continue validates
 * the result and asks for the distance if needed. DoPush then walks the targets through
 * GetNextGolem, queuing a PushData for each one that passes the affiliation filter.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using ActionEngine;
using UnityEngine;
using Action = ActionEngine.Action;

namespace GolemArcana
{
	[Serializable]
	[ActionCapture (
		Note = "Push the target golem N region(s) according to push rules",
		Category = "Verb"
	)]
	[ActionExposed]
	public class Push : Action
	{
		private AbilityTargetAffiliationType affiliation = AbilityTargetAffiliationType.AbilityTargetAffiliationType_All;
		
		private Golem target = null;
		private Golem[] targets = null;
		private Action getTarget = null;

		/// <summary>
		/// Holds a fixed distance from JSON, or the getDistance result for the current run.
		/// </summary>
		private int? distance = null;
		private Action getDistance = null;

		private PushBehavior pushBehavior;

		[NonSerialized]
		private GameModel model = null;
		/// <summary>
		/// Position in targets for GetNextGolem; Start resets it.
		/// </summary>
		private int index = 0;

		public Push ()
		{
		}

		public void PushParamData(Golem target, int distance, PushBehavior pushBehavior, 
		                          [Optional][DefaultParameterValue(AbilityTargetAffiliationType.AbilityTargetAffiliationType_All)]AbilityTargetAffiliationType affiliation)
		{
		}

		public override System.Type ResultType
		{
			get { return typeof(void); }
		}

		public override void FromJSON (ActionEnvironment environment, Hashtable json)
		{
			ConditionalDescriptionFromJSON(environment, json);
			
			json = (Hashtable)json["params"];
			getTarget = environment.CreateActionFromJson ((Hashtable)json["target"]);

			object dVal = json["distance"];
			// JSON numbers arrive as double, so a number becomes a fixed distance and anything
			// else is read as a nested action that computes it.
			if (dVal.GetType() == typeof(double))
			{
				distance = (int)((double)dVal);
			}
			else
			{
				getDistance = environment.CreateActionFromJson ((Hashtable)dVal);
			}

			string behaviorStr = (string)json["pushBehavior"];
			// Enum.Parse throws if the string is not a PushBehavior name.
			pushBehavior = (PushBehavior)Enum.Parse(typeof(PushBehavior), behaviorStr);

			affiliation = AbilityTargetAffiliationType.AbilityTargetAffiliationType_All;
			if(json.ContainsKey("affiliation"))
				affiliation = (AbilityTargetAffiliationType) Enum.Parse(typeof(AbilityTargetAffiliationType), (string) json["affiliation"]);
			
			name = "Push";
		}

		public override void Start(ActionInvocation ai)
		{
			index = 0;
			target = null;
			targets = null;
			model = null;

			// A computed distance is cleared so it is fetched again on each run, while a fixed one
			// from JSON stays.
			if (getDistance != null)
			{
				distance = null;
			}

			ai.Invoke(getTarget);
		}

		/// <summary>
		/// Called first with the target result and then, when getDistance is set, with the distance
		/// result; target or targets being set tells the two calls apart.
		/// </summary>
		public override void Continue(ActionInvocation ai, object result)
		{
			// Neither target field set means this call carries the target result.
			if (target == null && targets == null)
			{
				target = result as Golem;
				if (target != null)
				{
					if (!target.Alive)
					{
						log.Info ("Push failed, target is dead!");
						ai.Return(false);
						return;
					}

					if (target.HasStatusFlag(StatusFlags.StatusFlags_IgnoreDisplacement))
					{
						log.Info(target.Name + " is set to ignore displacement");
						ai.Return(false);
						return;
					}

					// Each of these three checks ends the action with false, and nothing is
					// pushed.
					if (result is Construct)
					{
						log.Info("Cannot push constructs");
						ai.Return(false);
						return;
					}
				}
				else
				{
					// A region result pushes every golem in it.
					Region region = result as Region;
					if (region != null)
					{
						targets = region.GetGolems ();
					}
					else
					{
						log.Info ("Push failed, no target detected");
						ai.Return(false);
						return;
					}
				}

				if (getDistance != null)
				{
					ai.Invoke(getDistance);
					return;
				} 
			}
			else 
			{
				// Reached only on the second call, which carries the getDistance result.
				if (distance == null)
				{
					distance = (int)result;
				}
			}
			DoPush();

			ai.Return(true);
		}

		public override void Resume(ActionInvocation ai)
		{
			ai.Return(true);
		}

		private void DoPush()
		{
			for (Golem g = GetNextGolem (); g != null; g = GetNextGolem()) 
			{
				Golem golemToPush = g;
				model = g.ActiveModel;
				TargetingInfo info = model.CurrentTargetInfo;

				// If we are pushing the attacker, we must adjust some things
				if (pushBehavior == PushBehavior.PushBehavior_AttackerToTarget)
					g = info.ActiveGolem;

				// In some cases (such as counter attack), the active golem may be null
				Golem attacker = info.ActiveGolem;
				if (attacker == null)
					attacker = info.ActiveAbility.Army.DummyGolem;

				// In some other cases, the target golem may be null (such as counter attack)
				Golem target = info.TargetGolem;
				if (target == null)
					target = g;

				// With affiliation All, no check runs; otherwise CheckAffiliation compares the
				// attacker with the original target, not with g.
				if (affiliation == AbilityTargetAffiliationType.AbilityTargetAffiliationType_All ||
					GolemUtils.CheckAffiliation(affiliation, attacker, golemToPush))
				{
					model.QueuePush(new PushData(info.ActiveAbility, attacker, target, g, (int)distance, pushBehavior));
					
					g.GameRep.ShowFloatie(Localize.Strings.T("PUSHED"), Constants.WHITE_COLOR);
				}
			}
		}

		private Golem GetNextGolem()
		{
			Golem result = null;
			
			// The single target is returned once and then cleared; after that the region array is
			// walked, and null ends the loop in DoPush.
			if (target != null)
			{
				result = target;
				target = null;
			}
			
			if (targets != null && index < targets.Length)
			{
				result = targets[index++];
			}
			return result;
		}

		/// <summary>
		/// Plain record of one push, handed to the model's QueuePush.
		/// </summary>
		public class PushData
		{
			public Ability ability;
			public Golem attacker;
			public Golem target;
			public Golem pushed;
			public int distance;
			public PushBehavior pushBehavior;

			public PushData(Ability ability, Golem attacker, Golem target, Golem pushed, int distance, PushBehavior pushBehavior)
			{
				this.ability = ability;
				this.attacker = attacker;
				this.target = target;
				this.pushed = pushed;
				this.distance = distance;
				this.pushBehavior = pushBehavior;
			}
		}
	}
}
