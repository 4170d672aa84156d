/*
 * Clears a target region's obstructions for a colossus move. It adds an outcome line counting the
 * destroyed obstructions, then permanently sets the region's cover to medium and its obstruction
 * size to zero, with the colossus's obliterate ability as the source of both changes. All of the
 * work happens inside Start, so the action returns true at once; Continue and Resume only return
 * true.
 */
using System;
using UnityEngine;
using ActionEngine;

namespace GolemArcana
{
    /// <summary>
    /// Colossus obliterate action.
    /// 
    /// </summary>
    [System.Serializable]
    [ActionExposed]
    [ActionCapture(Note = "The colossus smashes its way into the target region, obliterating any obstructions in its path.", Category = "Verb")]
    public class ColossusObliterateAction : ActionEngine.Action
    {        
        Golem colossus;
        Region targetRegion;

        public ColossusObliterateAction(Golem colossus, Ability moveAbility, Region targetRegion) : base("ColossusObliterateAction") {            
            this.colossus = colossus;
            this.targetRegion = targetRegion;            
            Name = moveAbility.Name + " (Obliterate Obstructions)";
        }

        public override Type ResultType {
            get {
                return typeof(bool);
            }
        }

        public override void Start(ActionInvocation ai) {
            PerformObliterate(ai);
        }
                
        public override void Continue(ActionInvocation ai, object result) {
            ai.Return(true);            
        }

        public override void Resume(ActionInvocation ai) {
            ai.Return(true);
        }

        void PerformObliterate(ActionInvocation ai) {
            TargetingInfo targeting = GameModelAccessors.TargetInfo;
            // Plural suffix for the outcome text: a size of 1 reads "1 obstruction", a size of 2
            // reads "2 obstructions".
            string floatieText = ((targetRegion.terrainObstructionSize.Base == 1) ? string.Empty : "s");
            // The count is read here, before the modification below sets the obstruction size to
            // 0.
            targeting.outcomeStrings.Add(targetRegion.terrainObstructionSize.Base + " obstruction" + floatieText + " destroyed. Region now has MEDIUM Cover.\n");

            this.targetRegion.StatTracker.AddPermanentModification(colossus.colossusObliterateAbility, "_regionCover", Operation.Operation_Set, RegionCover.RegionCover_Medium);
            this.targetRegion.StatTracker.AddPermanentModification(colossus.colossusObliterateAbility, "_terrainObstructionSize", Operation.Operation_Set, 0);

            ai.Return(true);
        }        
    }
}
