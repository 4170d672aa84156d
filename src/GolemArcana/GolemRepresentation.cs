/*
 * Drives the on-board look of one golem: its facing, the tint of its base material by selection
 * state, a flag showing numbers above it, short-lived floating text, its death sequence and its
 * skin. Awake takes the base renderer's material into pulseMaterial, applies the default selection
 * tint and finds the child named Base. Every later tint change goes through SetMaterialColor onto
 * that material. Floaties and the flag share flagAnchor and a live-floatie count: the flag is
 * hidden while any floatie exists, and LateUpdate releases queued floaties at most one per second.
 * Death and removal dereference the golem field, so SetGolem must have been called first; floaties
 * only test its type.
 */
using System;
using System.Collections.Generic;
using Localize;
using ZENVORIA.Logging;

namespace GolemArcana
{
	public class GolemRepresentation : GameRepresentation
	{
		private static ILog log = Logger.GetLogger("Actor.Golem.Representation");

		private Golem golem;

		public static UnityEngine.Color baseColor = new UnityEngine.Color(0.25f, 0.25f, 0.25f, 1.0f);
		public static UnityEngine.Color gudannaColor = new UnityEngine.Color(1.0f, 0.5f, 0.5f, 1.0f);
		public static UnityEngine.Color duraniColor = new UnityEngine.Color(0.5f, 0.5f, 1.0f, 1.0f);
		public static UnityEngine.Color zikiaColor = new UnityEngine.Color(0.5f, 1.0f, 0.5f, 1.0f);
		public static UnityEngine.Color urugalColor = new UnityEngine.Color(1.0f, 1.0f, 0.0f, 1.0f);

		public static UnityEngine.Color selectableColor = new UnityEngine.Color(0.2509804f, 0.2509804f, 0.2509804f);
		public static UnityEngine.Color unselectableColor = new UnityEngine.Color(0.25f, 0.25f, 0.25f, 1.0f);
		public static UnityEngine.Color selectedColor = new UnityEngine.Color(0.34509805f, 0.34509805f, 0.34509805f);
		public static UnityEngine.Color targetedColor = new UnityEngine.Color(0.34509805f, 0.0f, 0.0f);

		[UnityEngine.SerializeField] private UnityEngine.MeshRenderer baseRenderer;
		private GolemFlag3D flag = null;
		public UnityEngine.GameObject flagAnchor;
		/// <summary>
		/// The flag is found lazily among flagAnchor's children and cached once found. While no
		/// GolemFlag3D exists there, it returns null and searches again on the next access, which
		/// is why every caller checks for null. CreateFlag fills the cache directly.
		/// </summary>
		private GolemFlag3D Flag3D
		{
			get
			{
				if (flag == null)
				{
					flag = flagAnchor.GetComponentInChildren<GolemFlag3D>();
				}
				return flag;
			}
		}

		/// <summary>
		/// Count of floaties created and not yet finished, queued ones included; it goes up in
		/// CreateFloatie and down in each floatie's callback.
		/// </summary>
		private int numFloaties = 0;
		/// <summary>
		/// Seconds since latestFloatie was shown, advanced in LateUpdate only once some floatie has
		/// been shown.
		/// </summary>
		private float lastFloatieTime = 0.0f;
		private Floatie3D latestFloatie = null;
		/// <summary>
		/// Floaties created while another appeared under one second ago; they stay inactive until
		/// LateUpdate releases them in arrival order.
		/// </summary>
		private Queue<Floatie3D> floatieQueue = new Queue<Floatie3D>();

		//wrappers around basic behavior
		private UnityEngine.Material pulseMaterial;

		public float golemHeight = 0.0f;

		public GolemClass golemClass;

		#region Orientation

		private GameFacing currentFacing = GameFacing.GameFacing_East;
		/// <summary>
		/// Setting a new facing snaps the local rotation to look along one axis: East is +X, West
		/// -X, North +Z, South -Z.
		/// </summary>
		public GameFacing CurrentFacing
		{
			get { return currentFacing; }
			set
			{
				// When thisTransform is null the new value is dropped as well, so currentFacing is
				// not changed without a rotation being applied.
				if (value == currentFacing || thisTransform == null)
				{
					//no change
					return;
				}
				currentFacing = value;
				if(currentFacing == GameFacing.GameFacing_East)
				{
					//POSITIVE X
					thisTransform.localRotation = EAST_ROTATION;
				}
				else if(currentFacing == GameFacing.GameFacing_West)
				{
					//NEGATIVE X
					thisTransform.localRotation = WEST_ROTATION;
				}
				else if(currentFacing == GameFacing.GameFacing_South)
				{
					//NEGATIVE Z
					thisTransform.localRotation = SOUTH_ROTATION;
				}
				else if(currentFacing == GameFacing.GameFacing_North)
				{
					//POSITIVE Z
					thisTransform.localRotation = NORTH_ROTATION;
				}
			}
		}

		/// <summary>
		/// Each rotation looks along a horizontal unit axis with Unity's default up vector, so the
		/// golem only ever turns about the vertical axis.
		/// </summary>
		private UnityEngine.Quaternion EAST_ROTATION = UnityEngine.Quaternion.LookRotation(new UnityEngine.Vector3(1f, 0f, 0f));
		private UnityEngine.Quaternion WEST_ROTATION = UnityEngine.Quaternion.LookRotation(new UnityEngine.Vector3(-1f, 0f, 0f));
		private UnityEngine.Quaternion NORTH_ROTATION = UnityEngine.Quaternion.LookRotation(new UnityEngine.Vector3(0f, 0f, 1f));
		private UnityEngine.Quaternion SOUTH_ROTATION = UnityEngine.Quaternion.LookRotation(new UnityEngine.Vector3(0f, 0f, -1f));

		#endregion

		#region Awake

		protected override void Awake()
		{
			base.Awake();
			
			if (baseRenderer != null)
			{
				// Renderer.material gives this renderer its own material instance, so tinting one
				// golem leaves others sharing the asset untouched; OnDestroy destroys this
				// instance.
				pulseMaterial = baseRenderer.material;
			}
			
			// Must follow the material lookup, otherwise SetMaterialColor finds no material and
			// the initial default tint is skipped.
			SetSelectionState(SelectionState.SelectionState_Default);

			//store our modelbase if we can, only do it once
			modelBase = FindModelBaseRecursive(this.transform);
		}

		/// <summary>
		/// Destroys the material instance taken in Awake so it does not outlive this component.
		/// </summary>
		private void OnDestroy()
		{
			if (pulseMaterial != null)
			{
				UnityEngine.Object.DestroyImmediate(pulseMaterial);
			}
			pulseMaterial = null;
		}
		#endregion

		/// <summary>
		/// Releases queued floaties one at a time. For example, three ShowFloatie calls in one
		/// frame show the first at once, activate the second once lastFloatieTime reaches 1 second,
		/// and activate the third about a second after that, since each release resets the timer to
		/// zero.
		/// </summary>
		private void LateUpdate()
		{
			if (latestFloatie != null)
			{
				lastFloatieTime += UnityEngine.Time.deltaTime;
			}
			if (floatieQueue.Count > 0 && lastFloatieTime >= 1.0f)
			{
				Floatie3D floatie = floatieQueue.Dequeue();
				floatie.thisGameObject.SetActive(true);
				lastFloatieTime = 0.0f;
				latestFloatie = floatie;
			}
		}
		
		public void SetGolem(Golem golem)
		{
			this.golem = golem;
		}

#region Miscellaneous

		#region Base

		private UnityEngine.GameObject modelBase;

		/// <summary>
		/// Depth-first search by name: the root is checked before its children, and children in
		/// index order. The first GameObject named Base on that walk is returned, or null if there
		/// is none.
		/// </summary>
		private UnityEngine.GameObject FindModelBaseRecursive(UnityEngine.Transform root)
		{
			if (root != null && root.gameObject.name == "Base")
			{
				return root.gameObject;
			}

			//no deal, find it in our children
			for (int i = 0; i < root.childCount; i++)
			{
				UnityEngine.GameObject retVal = FindModelBaseRecursive(root.GetChild(i));
				if (retVal != null)
				{
					return retVal;
				}
			}

			return null;
		}

		/// <summary>
		/// Shows or hides the Base child found in Awake; if none was found it logs a warning and
		/// does nothing.
		/// </summary>
		public void SetBaseActive(bool active)
		{
			if (modelBase == null)
			{
				log.Warn(this.name + " has no Model Base");
				return;
			}
			modelBase.SetActive(active);
		}

		#endregion

		#region Flag

		/// <summary>
		/// Builds a new flag from the GolemFlag3D prefab under Resources, binds it to the given
		/// golem and pins it at flagAnchor's origin with no local rotation. Assigning flag here
		/// spares Flag3D its child search.
		/// </summary>
		public void CreateFlag(Golem golem)
		{
			UnityEngine.GameObject prefab = UnityEngine.Resources.Load("Prefabs/GolemFlag3D") as UnityEngine.GameObject;
			UnityEngine.GameObject flagInstance = UnityEngine.Object.Instantiate(prefab) as UnityEngine.GameObject;
			flag = flagInstance.GetComponent<GolemFlag3D>();
			flag.SetData(golem);
			flagInstance.transform.parent = flagAnchor.transform;
			flagInstance.transform.localPosition = UnityEngine.Vector3.zero;
			flagInstance.transform.localRotation = UnityEngine.Quaternion.identity;
			float scale = 0.3f;
			// Shrinks x and y to 0.3 of the prefab size while z stays 1; CreateFloatie uses the
			// same scale.
			flagInstance.transform.localScale = new UnityEngine.Vector3(scale, scale, 1.0f);
		}

		public void ShowFlag(bool visible)
		{
			if (Flag3D != null)
			{
				Flag3D.flagGroup.gameObject.SetActive(visible);
			}
		}

		public void UpdateFlag(int flagNumber)
		{
			if (Flag3D != null)
			{
				Flag3D.SetFlagNumber(flagNumber);
			}
		}
		#endregion

		#region Floatie

		/// <summary>
		/// Null or empty text is ignored, and other text goes through Strings.T before display. A
		/// floatie is shown at once unless the last one appeared less than 1 second ago; in that
		/// case it is hidden and queued for LateUpdate.
		/// </summary>
		public void ShowFloatie(string text, UnityEngine.Color color)
		{
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			Floatie3D floatieInstance = CreateFloatie(Strings.T(text), color);
			
			// With no floatie shown yet, or the last one shown at least 1 second ago, the new one
			// stays visible and restarts the timer.
			if (latestFloatie != null && lastFloatieTime < 1.0f)
			{
				floatieInstance.thisGameObject.SetActive(false);
				floatieQueue.Enqueue(floatieInstance);
			}
			else
			{
				lastFloatieTime = 0.0f;
				latestFloatie = floatieInstance;
			}
		}
		/// <summary>
		/// Instantiates a Floatie3D prefab under flagAnchor, counts it in numFloaties and hides the
		/// flag straight away. The instance starts active, so ShowFloatie decides whether to hide
		/// it.
		/// </summary>
		private Floatie3D CreateFloatie(string text, UnityEngine.Color color)
		{
			UnityEngine.GameObject prefab = UnityEngine.Resources.Load("Prefabs/Floatie3D") as UnityEngine.GameObject;
			UnityEngine.GameObject floatieInstance = UnityEngine.Object.Instantiate(prefab) as UnityEngine.GameObject;
			++numFloaties;
			ShowFlag(false);
			Floatie3D floatie = floatieInstance.GetComponent<Floatie3D>();
			if (floatie != null)
			{
				// The callback handed to the floatie decrements the count, and the flag returns
				// only when it reaches zero. For example, two live floaties keep the flag hidden
				// until both callbacks have run.
				floatie.SetData(text, color, () =>
								{
									if((--numFloaties) == 0)
									{
										ShowFlag(true);
									}
									return;
								});
			}

			floatieInstance.transform.parent = flagAnchor.transform;

			// In flagAnchor's local space, Constructs get their floatie 80 units above the anchor
			// and other golems 20 units below it.
			if (golem is Construct)
			{
				floatieInstance.transform.localPosition = new UnityEngine.Vector3(0.0f, 80.0f, 0.0f);
			}
			else
			{
				floatieInstance.transform.localPosition = new UnityEngine.Vector3(0.0f, -20.0f, 0.0f);
			}

			floatieInstance.transform.localRotation = UnityEngine.Quaternion.identity;
			float scale = 0.3f;
			floatieInstance.transform.localScale = new UnityEngine.Vector3(scale, scale, 1.0f);
			return floatie;
		}
		#endregion

		#region Death

		/// <summary>
		/// Coroutines cannot run on an inactive GameObject, so an object already hidden is taken
		/// off the board at once, without delay or effects.
		/// </summary>
		public void OnDeath(bool doFX)
		{
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(DeathRoutine(doFX));
			}
			else
			{
				RemoveFromBoard();
			}
			
		}

		/// <summary>
		/// With FX, it waits 1 second, then waits as long as golem.PauseDeath holds. It then spawns
		/// the death effect at the golem's position, plays the death sound, waits 2 more seconds
		/// and removes the golem, so at least 3 seconds pass in all. Without FX, only the
		/// PauseDeath wait comes before removal.
		/// </summary>
		private System.Collections.IEnumerator DeathRoutine(bool doFX)
		{
			if (doFX)
			{
				yield return new UnityEngine.WaitForSeconds(1.0f);
			}

			// Polled every frame; removal waits for as long as golem.PauseDeath is true.
			while (golem.PauseDeath)
			{
				yield return null;
			}

			if (doFX)
			{
				UnityEngine.Object vfx = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("VFX/fx_Death", typeof(UnityEngine.GameObject)));
				(vfx as UnityEngine.GameObject).transform.position = thisTransform.position;

				SoundManager.PlaySound(SoundConstants.SFX_GOLEM_DEATH_00);

				yield return new UnityEngine.WaitForSeconds(2.0f);
			}
			RemoveFromBoard();
		}

		/// <summary>
		/// Hides the object first, then moves the golem to a null region with no movement type; a
		/// Construct goes through its own two-argument MoveToRegion.
		/// </summary>
		private void RemoveFromBoard()
		{
			base.gameObject.SetActive(false);

			//we have special logic for constructs
			if (golem is Construct)
			{
				(golem as Construct).MoveToRegion(null, MovementType.MovementType_None);
			}
			else
			{
				golem.MoveToRegion(null, MovementType.MovementType_None, false);
			}
		}

		#endregion

#endregion

#region Color

		public SelectionState CurrentSelectionState { get { return selectionState.Current; } }

		/// <summary>
		/// Shows value as the to-hit number on the flag, when one exists, and switches to the
		/// targeted tint.
		/// </summary>
		public void SetTargeted(int value)
		{
			if (Flag3D != null)
			{
				Flag3D.SetToHitNumber(value);
			}
			SetSelectionState(SelectionState.SelectionState_Targeted);
		}

		public void ClearTargeted()
		{
			if (Flag3D != null)
			{
				// Passes -1 in place of a to-hit value, then returns to the default tint.
				Flag3D.SetToHitNumber(-1);
			}
			SetSelectionState(SelectionState.SelectionState_Default);
		}

		private StatisticSimple<SelectionState> selectionState = new StatisticSimple<SelectionState>(SelectionState.SelectionState_Default);
		/// <summary>
		/// Records the state and applies its tint. Default and any unlisted state use defaultColor,
		/// which starts black and is changed through SetDefaultColor.
		/// </summary>
		public void SetSelectionState(SelectionState state)
		{
			selectionState.Current = state;
			switch (state)
			{
				case SelectionState.SelectionState_Default:
					SetMaterialColor(defaultColor);
					break;
				case SelectionState.SelectionState_Selectable:
					SetMaterialColor(selectableColor);
					break;
				case SelectionState.SelectionState_Unselectable:
					SetMaterialColor(unselectableColor);
					break;
				case SelectionState.SelectionState_Selected:
					SetMaterialColor(selectedColor);
					break;
				case SelectionState.SelectionState_Targeted:
					SetMaterialColor(targetedColor);
					break;
				default:
					SetMaterialColor(defaultColor);
					break;
			}
		}

		/// <summary>
		/// Reapplies the state that selectionState reports as Last, through the same tint logic.
		/// </summary>
		public void SetPrevious()
		{
			SetSelectionState(selectionState.Last);
		}

		private UnityEngine.Color defaultColor = UnityEngine.Color.black;
		/// <summary>
		/// Applies the new colour at once whatever the current selection state, so a Targeted golem
		/// shows the default tint until the next SetSelectionState call.
		/// </summary>
		public void SetDefaultColor(UnityEngine.Color color)
		{
			defaultColor = color;
			SetMaterialColor(defaultColor);
		}

		/// <summary>
		/// Does nothing until Awake has taken a material from a base renderer.
		/// </summary>
		public void SetMaterialColor(UnityEngine.Color color)
		{
			if (pulseMaterial != null)
			{
				pulseMaterial.color = color;
			}
		}

		/// <summary>
		/// Swaps the whole material on myRenderer for one of the serialized skins. Missing skins or
		/// a missing renderer are logged as errors, while an index outside 0 to skins.Length - 1 is
		/// ignored silently; for example, index 3 with three skins changes nothing.
		/// </summary>
		public void SetMaterialIndex(int index)
		{
			if (skins == null)
			{
				log.Error("Cannot set Skin Index, none are assigned");
				return;
			}
			if (myRenderer == null)
			{
				log.Error("Cannot set Skin Index, MyRenderer is NULL");
				return;
			}

			if (index < 0 || index >= skins.Length)
			{
				return;
			}
			myRenderer.material = skins[index];
		}

		[UnityEngine.SerializeField]
		private UnityEngine.Material[] skins;
		#endregion
	}
}
