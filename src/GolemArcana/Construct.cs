/*
 * A golem created by a relic that places itself on board regions. SpawnConstruct moves it onto a
 * region without a movement type, or hides its representation when the region's terrain is
 * undefined. MoveToRegion records the first region as the starting location and asks the region to
 * accept the golem. On success it marks itself as the new region's active construct and clears
 * itself from the previous region. Passing null takes it off its current region.
 */
using UnityEngine;
using ActionEngine;
using ZENVORIA.Logging;

namespace GolemArcana
{
	[System.Serializable]
	[ActionEngine.ActionExposed]
	public class Construct : Golem, IStatModSource, ICombatParticipant
	{
		[System.NonSerialized]
		private static ILog log = ZENVORIA.Logging.Logger.GetLogger("Actor.Construct");

		private Relic parentRelic;
		public Relic ParentRelic
		{
			get { return this.parentRelic; }
		}

		public Construct(Relic parentRelic)
			: base()
		{
			this.parentRelic = parentRelic;
			// Set to initialized at construction, so MoveToRegion works immediately.
			this.initialized = true;
			this.noMove = new GolemMovement(MovementType.MovementType_None, 0, 0, false, this);
		}

		public void SetParentRelic(Relic parent)
		{
			this.parentRelic = parent;
			//NOTE: we don't need to set anything for the parent.
		}

		public void SpawnConstruct(Region region)
		{

			log.Info("Construct " + ToString() +  " spawning at " + region);

			if (region.CurrentTerrainType == TerrainType.TerrainType_Undefined)
			{
				log.Error("Failed to find a region to spawn construct on! " + ToString());
				GameRep.gameObject.SetActive(false);

			}
			else
			{
				MoveToRegion(region, MovementType.MovementType_None);
			}

		}

		public bool MoveToRegion(Region region, MovementType moveType)
		{
			if(!this.initialized){
				return false;
			}
			else if(this.StartingLocation == null){
				// Set only on the first call, even if that move then fails.
				this.StartingLocation = region;
			}

			// Moving to the current region returns true and changes nothing.
			if(this.location.Current == region){
				log.Info("Construct " + ToString() +  " MoveToRegion failed for [" + region + "], We're already here!");
				return true;
			}
			else if(region != null)
			{
				
				if (region.MoveGolemHere(this, moveType, true))
				{
					this.location.Current = region;
					this.location.Current.SetActiveConstruct(this);
					
					// The previous region is cleared only after the new region has accepted the
					// construct.
					if (this.location.Last != null)
					{
						this.location.Last.RemoveGolemFromHere(this);
						this.location.Last.SetActiveConstruct(null);
					}
					return true;
				}
				else
				{
					// A refused move leaves the location unchanged and returns false.
					log.Warn("Construct " + ToString() +  " failed to move to region " + region.Name);

				}
			}
			else //NOTE: Will moving to null really move something off the board?
			{
				// With a null region, the construct leaves its current region, if it has one, and
				// the call returns true.
				if(this.location.Current != null){
					this.location.Current.RemoveGolemFromHere(this);
					this.location.Current.SetActiveConstruct(null);
				}
					
				this.location.Current = null;
				return true;
			}

			return false;
		}

	}

}
