/*
 * Shows one map region in the world. It places and tears down the region's props at worldPos: the
 * depleted mana well model, the mana well effect, the capture obelisk, and the blessing and curse
 * effects. When the map view is on, it swaps those props for a flat map icon. InitializeMana and
 * setAsCapturePoint build props from the parent Region's state, SetAsObjectiveMarker rebuilds the
 * icon, and ShowMapIcon flips between icon and props. captureColor is shared state: the color
 * setters write it and every icon recolor reads it, so a color must be set before the icon is
 * shown or rebuilt.
 */
using UnityEngine;
using System.Collections;

namespace GolemArcana
{
	
	
	public class RegionRepresentation : GameRepresentation
	{
        /// <summary>
        /// Shader values written to the obelisk by SetCaptureOpacity. The Default pair is used when
        /// no army is given, and the Controlled pair when the given army's player is in the capture
        /// zone.
        /// </summary>
        private const float AlphaPower_Default = 1.71428571f;
        private const float AllPower_Default = 1.6071428f;
        private const float AlphaPower_Controlled = 0.0f;
        private const float AllPower_Controlled = 10f;
		
		/// <summary>
		/// Added to the transform position to get worldPos, so a region at (100, 0, 200) puts its
		/// props at (150, 0, 250).
		/// </summary>
		public Vector3 tileOffsetVec = new Vector3(50, 0, 50);

		
		public RegionFlood regionFlood;
		
		private GameObject manaWell;
		private GameObject manaWellVFX;
		private GameObject capturePoint;
		
		/// <summary>
		/// Replaced by setAsCapturePoint. SetCaptureOpacity asks it which players hold the zone.
		/// </summary>
		private CaptureZone captureData = new CaptureZone(0, string.Empty, int.MinValue, int.MaxValue);
		/// <summary>
		/// Tint for the map icon and the obelisk; white means no army.
		/// </summary>
		private Color captureColor = Color.white;
		
		/// <summary>
		/// Last value given to ShowMapIcon, reapplied when SetAsObjectiveMarker rebuilds a mana or
		/// capture icon.
		/// </summary>
		public bool showingMapIcon;
		
		/// <summary>
		/// Only one icon exists at a time, whether mana, capture point or objective; whichever
		/// method runs first with none present creates it.
		/// </summary>
		private GameObject mapLayoutIcon;
		
		public Vector3 worldPos { get {
				return thisTransform.position + tileOffsetVec;
			} }
		
		// Added to handle blessing each turn
		private bool showingBless = false;
		/// <summary>
		/// Set by TryStartBlessCurseCycle and BlessCurseCycle; while it is true, further starts are
		/// ignored.
		/// </summary>
		private bool blessCurseCycleRunning = false;
        private GameObject blessingEffect, curseEffect, blessingCurseEffect;

        public GameObject BlessingEffect
        {
			get { return blessingEffect; }
            set
            {
				blessingEffect = value;
				PositionBlessingOrCurseEffect(blessingEffect);
			}
        }

		/// <summary>
		/// Only sets the effect's world position and does not parent it; null is a no-op.
		/// </summary>
		private void PositionBlessingOrCurseEffect(GameObject effect)
		{
			if (effect == null)
				return;
			Vector3 pos = worldPos;
			effect.transform.position = pos;
		}
		
        public GameObject CurseEffect
        {
			get { return curseEffect; }
            set
            {
				curseEffect = value;
				PositionBlessingOrCurseEffect(curseEffect);
			}
        }

        public GameObject BlessingCurseEffect
        {
			get { return blessingCurseEffect; }
            set
            {
				// A combined effect replaces both single effects, so those are destroyed first.
				// Assigning null only clears the combined reference and leaves any single effects
				// alone.
				if(value != null)
                {
					if (blessingEffect != null) {
						Object.Destroy(blessingEffect);
						blessingEffect = null;
					}

					if (curseEffect != null) {
						Object.Destroy(curseEffect);
						curseEffect = null;
					}
				}
				blessingCurseEffect = value;
				PositionBlessingOrCurseEffect(blessingCurseEffect);
			}
        }

        
		[SerializeField]
		public TextMesh debugTextObject;
		
		public string DebugText
		{
			get { return debugTextObject.text; }
			// Setting does nothing when no TextMesh is assigned.
			set { if (debugTextObject != null) {
					debugTextObject.text = value;	
				}
			}
		}
		
		public bool RenderDebugText {
			set {
				if (debugTextObject != null) {
					debugTextObject.gameObject.SetActive(value);
				}
			}
		}

		/// <summary>
		/// Returns the first TextMesh that GetComponentInChildren finds. Failing that, it recurses
		/// into each child in order, stops at the first hit, and gives null if none is found.
		/// </summary>
		private TextMesh FindTextMesh(GameObject go)
		{
			TextMesh tm = go.GetComponentInChildren<TextMesh>();
			if (tm != null) {
				return tm;
			}
			
			for (int i = 0; i < go.transform.childCount; i++) {
				tm = FindTextMesh(go.transform.GetChild(i).gameObject);
				if (tm != null) {
					break;
				}
			}
			
			return tm;
		}

		private Quaternion GetTextObjectRotation(GameObject go)
		{
			//the way to do this that doesn't break get out of scope with
			//our object hierarchy is actually just to get the rotation of the topmost GO
			while(go != null && go.transform.parent != null){
				go = go.transform.parent.gameObject;
			}
			// The root has no parent, so its local rotation is also its world rotation.
			return go.transform.localRotation;
		}

        [SerializeField]
        public TextMesh manaTextObject;
		
		//Need to make sure this happens before ApplyState, or manaWell doesn't work properly
		public void Initialize(RegionReference regionRef)
		{
			// The rotation is taken from the topmost object of the hierarchy, and the text
			// rotations below are built against it.
			Quaternion rotation = GetTextObjectRotation(this.gameObject);

			// Mana text
			Vector3 offset = new Vector3(-40.0f, 0.0f, -40.0f);
   			// Shifts the mana text 40 units back along both world X and Z from where it was
   			// placed.
   			manaTextObject.gameObject.transform.position += offset;
			// Combines the inverse of the root rotation with a 90 degree turn about X; the debug
			// text is given the same local rotation below.
			Quaternion textRotation = Quaternion.Inverse(rotation) * Quaternion.Euler(90.0f, 0.0f, 0.0f);
 			manaTextObject.gameObject.transform.localRotation = textRotation;
 			// Both texts start hidden; RenderDebugText is what shows the debug one.
 			manaTextObject.gameObject.SetActive(false);
			
			debugTextObject.gameObject.transform.localRotation = textRotation;
			debugTextObject.text = string.Empty;
 			debugTextObject.gameObject.SetActive(false);
		}

		public void InitializeMana()
		{
			Region parentRegion = parentActor as Region;
			// Without an active, switched-on well, any old effect is removed and nothing is built;
			// a depleted model made earlier is left in place.
			if (parentRegion.ManaWell == null ||
			    !parentRegion.ManaWell.isActive.Current ||
			    parentRegion.ManaWell.manaState.Current == ManaWell.ManaWellState.ManaWellState_Off)
			{
				if(manaWellVFX != null)
				{
					// Destroy takes effect only at the end of the frame, so the effect is detached
					// and hidden first to make it vanish at once.
					manaWellVFX.transform.parent = null;
					manaWellVFX.SetActive(false);
					Object.Destroy(manaWellVFX);
				}
				return;
			}
			
			// The depleted model is made once and never destroyed here; only the effect below is
			// rebuilt on each call.
			if (manaWell == null) {
				manaWell = Object.Instantiate(Resources.Load("Prefabs/Environment/ManaWell_Depleted", typeof(GameObject))) as GameObject;
				manaWell.transform.parent = thisTransform;
				manaWell.transform.position = worldPos;
				manaWell.transform.localScale = Vector3.one;
			}
			
			// Any earlier effect is always removed first, so repeated calls leave at most one.
			if(manaWellVFX != null)
			{
				manaWellVFX.transform.parent = null;
				manaWellVFX.SetActive(false);
				Object.Destroy(manaWellVFX);
			}
			
			// An existing icon is reused, so a region that already has a capture point icon keeps
			// it.
			if (mapLayoutIcon == null) {
				mapLayoutIcon = Object.Instantiate(Resources.Load("Prefabs/Environment/MapIconMana", typeof(GameObject))) as GameObject;
 				mapLayoutIcon.transform.parent = thisTransform;
 				Vector3 pos = worldPos;
 				pos.y = 3f;
 				mapLayoutIcon.transform.position = pos;
 				mapLayoutIcon.transform.localScale = Vector3.one;
				mapLayoutIcon.SetActive(false);
			}
			
			// Will this region have a mana well?
			if (parentRegion.ManaWell.manaState.Current == ManaWell.ManaWellState.ManaWellState_Large) {
				// Large and Small both create the same effect prefab at unit scale; any other
				// active state gets the depleted model only.
				manaWellVFX = Object.Instantiate(Resources.Load("Prefabs/Environment/ManaWell", typeof(GameObject))) as GameObject;
				manaWellVFX.transform.parent = thisTransform;
				manaWellVFX.transform.position = worldPos;
				manaWellVFX.transform.localScale = Vector3.one;
           	} else if (parentRegion.ManaWell.manaState.Current == ManaWell.ManaWellState.ManaWellState_Small) {
				manaWellVFX = Object.Instantiate(Resources.Load("Prefabs/Environment/ManaWell", typeof(GameObject))) as GameObject;
				manaWellVFX.transform.parent = thisTransform;
				manaWellVFX.transform.position = worldPos;
				manaWellVFX.transform.localScale = Vector3.one;
			}
		}
		
		/// <summary>
		/// Turning a region on stores the new zone data but builds the obelisk and icon only if
		/// they are missing, so a later call with other data does not recolor them. Turning it off
		/// destroys both, including a mana icon if that was the one present.
		/// </summary>
		public void setAsCapturePoint(bool isCapturePoint, CaptureZone captureData)
		{
			if (isCapturePoint)
			{
				this.captureData = captureData;

				// only put down the right amount of capture points
				if (capturePoint == null)
				{
					capturePoint = Object.Instantiate(Resources.Load("Prefabs/Environment/VictoryPoint_Obelisk", typeof(GameObject))) as GameObject;
					capturePoint.transform.parent = thisTransform;
					capturePoint.transform.position = worldPos;
					capturePoint.transform.localScale = Vector3.one;

					int applicableIndex = -1;
					// The obelisk takes an army's color only when the zone names exactly one army.
					// One entry with index 2 gives army 2's color, while zero or two entries pass
					// -1 and give white.
					if (captureData.captureData.Length == 1) {
						applicableIndex = captureData.captureData[0].applicableArmyIdx;
					}
					SetCaptureColorForArmyIndex(applicableIndex);
				}

				if (mapLayoutIcon == null) {
					mapLayoutIcon = Object.Instantiate(Resources.Load("Prefabs/Environment/MapIconCapturePoint", typeof(GameObject))) as GameObject;
					mapLayoutIcon.transform.parent = thisTransform;
					Vector3 pos = worldPos;
					pos.y = 3f;
					mapLayoutIcon.transform.position = pos;
					mapLayoutIcon.transform.localScale = Vector3.one;
					mapLayoutIcon.SetActive(false);
				}
			} else {
				if (capturePoint != null)
				{
					Object.Destroy(capturePoint);
					capturePoint = null;
				}
				if (mapLayoutIcon != null)
				{
					Object.Destroy(mapLayoutIcon);
					mapLayoutIcon = null;
				}
			}
		}

		public void SetAsObjectiveMarker(bool isObjective, int armyIndex)
		{
			// The icon is always rebuilt from scratch, so whatever kind existed before is
			// destroyed first.
			if (mapLayoutIcon != null) {
				Object.Destroy(mapLayoutIcon);
				mapLayoutIcon = null;
			}

			bool isOverridden = false;
			Region reg = parentActor as Region;
			// If it's an objective marker, override the appearance so that the user can
			// pick this out as a point of interest.
			if (isObjective) {
				mapLayoutIcon = Object.Instantiate(Resources.Load("Prefabs/Environment/MapIconObjective", typeof(GameObject))) as GameObject;
			} else {
				if (reg.ManaWell != null) {
					mapLayoutIcon = Object.Instantiate(Resources.Load("Prefabs/Environment/MapIconMana", typeof(GameObject))) as GameObject;
					// Mana icons stay white whatever army index was passed in.
					armyIndex = -1;
					isOverridden = true;
				}

				// A region that is both a mana well and a capture point gets the capture icon; the
				// mana icon made just above is destroyed and replaced.
				if (reg.IsCapturePoint) {
					if (mapLayoutIcon != null) {
						Object.Destroy(mapLayoutIcon);
					}
					mapLayoutIcon = Object.Instantiate(Resources.Load("Prefabs/Environment/MapIconCapturePoint", typeof(GameObject))) as GameObject;
					isOverridden = true;
				}
			}

			// A non-objective region with neither a well nor a capture point ends up with no icon.
			if (mapLayoutIcon != null)
			{
				mapLayoutIcon.transform.parent = thisTransform;
 				Vector3 pos = worldPos;
 				pos.y = 3f;
 				mapLayoutIcon.transform.position = pos;
 				mapLayoutIcon.transform.localScale = Vector3.one;
				// This also repaints the obelisk, if there is one, with the same color.
				SetCaptureColorForArmyIndex(armyIndex);
				// Objective icons are tinted here with the army color; mana and capture icons are
				// tinted when ShowMapIcon runs below.
				if (!isOverridden) {
					MeshRenderer[] arr = mapLayoutIcon.GetComponentsInChildren<MeshRenderer>();
					foreach (MeshRenderer renderer in arr) {
						renderer.material.color = captureColor;
					}
				}
			}

			// Now show these things if necessary
			if (isOverridden) {
				ShowMapIcon(showingMapIcon);
			}

		}
		
		/// <summary>
		/// Any failure to find a color leaves white. A negative index clears the obelisk tint at
		/// once, while a missing model leaves captureColor white without touching the obelisk.
		/// </summary>
		public void SetCaptureColorForArmyIndex(int index)
		{
			captureColor = Color.white;
			if(index >= 0)
			{	
				GameModel model = GameModelAccessors.Model;
				if (model != null) {
					Army target = model.GetArmyByIndex(index);
					SetCaptureColorForArmy(target);
				}
			} else {
				SetCaptureColorForArmy(null);
			}
		}

		public void SetCaptureOpacity(Army army)
		{
            if (capturePoint == null) return;
            
            // An army that does not hold the zone changes nothing, so the obelisk keeps whatever
            // values it last had.
            if(army == null)
			{
                // Reading renderer.material gives this obelisk its own material instance, so other
                // obelisks are unaffected.
                capturePoint.renderer.material.SetFloat("_AlphaPower", AlphaPower_Default);
                capturePoint.renderer.material.SetFloat("_AllPower", AllPower_Default);
            }
			else if(captureData.CaptureZoneContainsArmy(army.PlayerNumber))
			{
                capturePoint.renderer.material.SetFloat("_AlphaPower", AlphaPower_Controlled);
                capturePoint.renderer.material.SetFloat("_AllPower", AllPower_Controlled);
            }
        }

		public void SetCaptureColorForArmy(Army army)
		{
			// Only the obelisk is repainted here; the map icon takes captureColor the next time it
			// is shown or rebuilt.
			captureColor = army != null ? army.ArmyColor : Color.white;
			if(capturePoint != null)
			{
				capturePoint.renderer.material.SetColor("_InnerColor", captureColor);
				capturePoint.renderer.material.SetColor("_RimColor", captureColor);
			}
		}


        /// <summary>
        /// Does nothing while a cycle is running or unless both single effects exist. Otherwise it
        /// marks the cycle running and shows only the effect passed in, which counts as the
        /// blessing only if it is that exact object.
        /// </summary>
        public void TryStartBlessCurseCycle(GameObject mostRecent) {

            if (blessCurseCycleRunning) {
                return;
            }

            if(blessingEffect!=null && curseEffect!=null)
            {
                blessCurseCycleRunning = true;
                showingBless = mostRecent == blessingEffect;
                blessingEffect.SetActive(showingBless);
                curseEffect.SetActive(!showingBless);
            }
        }
        
        /// <summary>
        /// Alternates the two effects every BLESS_CURSE_CYCLE_TIME seconds, starting with the one
        /// passed in, using a local flag rather than the field.
        /// </summary>
        IEnumerator BlessCurseCycle(GameObject currentEffect) {

            blessCurseCycleRunning = true;
            bool showingBless = currentEffect == blessingEffect;

			blessingEffect.SetActive(showingBless);
			curseEffect.SetActive(!showingBless);

			while (true) {
                // Once either effect is gone, for example after a combined effect replaced them,
                // the survivor is left visible. The running flag is cleared so a new cycle can
                // start.
                if (blessingEffect == null || curseEffect == null) {
					// one of the effects was destroyed
					if (blessingEffect != null) {
						blessingEffect.SetActive(true);
                    }
					if (curseEffect != null) {
						curseEffect.SetActive(true);
                    }
                    blessCurseCycleRunning = false;
                    yield break;
                }

                yield return new WaitForSeconds(Constants.BLESS_CURSE_CYCLE_TIME);
				showingBless = !showingBless;
				blessingEffect.SetActive(showingBless);
				curseEffect.SetActive(!showingBless);
			}
		}

		/// <summary>
		/// Icon and props take opposite states. With shouldShow true the icon appears and the mana
		/// well model, its effect and the obelisk hide; with false the props return.
		/// </summary>
		public void ShowMapIcon(bool shouldShow)
		{
			showingMapIcon = shouldShow;

			// When this is hidden, it needs to double flip
			if (mapLayoutIcon != null) {
				Region parentRegion = parentActor as Region;
				// Objective regions keep their icon even with the map view off, so
				// ShowMapIcon(false) there shows the icon and the obelisk together.
				mapLayoutIcon.SetActive(shouldShow || parentRegion.IsObjectiveMarker);
				if (shouldShow || parentRegion.IsObjectiveMarker) {
					// now we need to make sure we're recoloring this icon
					MeshRenderer[] arr = mapLayoutIcon.GetComponentsInChildren<MeshRenderer>();
					foreach (MeshRenderer renderer in arr) {
						renderer.material.color = captureColor;
					}
				}
			}
			
			if(manaWell != null)
			{
				manaWell.SetActive(!shouldShow);
			}
			
			if(manaWellVFX != null)
			{
				manaWellVFX.SetActive(!shouldShow);
			}
			
			if(capturePoint != null)
			{
				capturePoint.SetActive(!shouldShow);
			}
		}
    }
}
