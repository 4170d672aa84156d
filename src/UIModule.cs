/*
 * Keeps UI modules in a tree and mirrors that tree onto the Unity transform hierarchy. Children
 * stay ordered so that priority children sit at the end, and every insert or pool broadcasts a
 * UIRenderUpdateMessage through the manager. HandleMessage then stores each module's depth and
 * blocked state, and HandleVisibility switches the representation on or off. When the
 * representation turns on, scenario triggers run at the end of the frame. GetModuleByType reuses a
 * pooled module or builds a new one, and PoolHelper later returns it to the pool or destroys it.
 */
using GolemArcana;
using GolemArcana.Collections.Generic;
using ZENVORIA.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIModule : MonoBehaviour
{
	#region Member Vars
	[SerializeField]
	private UIModule parent;
	[SerializeField]
	private List<UIModule> children = new List<UIModule>();

	/// <summary>
	/// Cached state that SetRepresentationActive compares against, so that repeated requests for
	/// the same state do nothing.
	/// </summary>
	protected bool representationOn = false;
	[SerializeField]
	protected GameObject representation;
	protected UIPanel myPanel;

	protected List<UIWidget> containedWidgets = new List<UIWidget>();
	protected List<UIModuleWidget> containedModuleWidgets = new List<UIModuleWidget>();
	protected MinMax localDepthMinMax = new MinMax();

	/// <summary>
	/// Set when the representation toggles; LateUpdate uses it and clears it in the same frame.
	/// </summary>
	protected bool shouldRefreshOnLateUpdate = false;
	/// <summary>
	/// False only for modules that GetModuleByType built as a bare GameObject; PoolHelper destroys
	/// those modules instead of pooling them.
	/// </summary>
	private bool shouldPool = true;
	protected bool isFullscreen = false;
	/// <summary>
	/// Comes from each UIRenderUpdateMessage; a value of 0 makes TopMost true.
	/// </summary>
	private int localRenderDepth = 0;
	/// <summary>
	/// Starts as true, so a new module stays invisible until the first render update or a reuse by
	/// GetModuleByType clears it.
	/// </summary>
	protected bool visuallyBlocked = true;
	private bool hidden = false;
	/// <summary>
	/// PoolChildren skips such a child, but it is still pooled when its parent is pooled, because
	/// PoolHelper passes poolAll as true.
	/// </summary>
	public bool onlyPoolWithParent = false;
	/// <summary>
	/// AddChild inserts new modules in front of the first priority child, which keeps priority
	/// children at the right-hand end of the list.
	/// </summary>
	public bool priority = false;
	public UIManager manager;

	protected static ILog log = Logger.GetLogger("UIModule");
	#endregion

	#region Properties / Accessors
	public int RenderDepth { get { return this.localRenderDepth; } }
	public bool TopMost { get { return this.localRenderDepth == 0; } }
	public bool VisuallyBlocked { get { return this.visuallyBlocked; } }
	/// <summary>
	/// The setter changes only visuallyBlocked, so setting Visible to true does not clear hidden.
	/// </summary>
	public bool Visible
	{
		get { return !visuallyBlocked && !hidden; }
		protected set { visuallyBlocked = !value; }
	}
	public bool Hidden
	{
		get { return hidden; }
		set { hidden = value; }
	}
	public int ChildCount { get { return this.children.Count; } }
	public UIModule TreeParent
	{
		get { return this.parent; }
		set { this.parent = value; }
	}
	
	public GameObject GameObjectParent
	{
		get
		{
			if (transform.parent != null)
			{
				return transform.parent.gameObject;
			}
			return null;
		}
		// With null the object is deactivated before it is unparented; the saved world pose
		// becomes its local pose, so it stays where it was. Under a new parent the old world
		// position and rotation are applied as local values relative to that parent.
		set
		{
			if (value == null)
			{
				gameObject.SetActive(false);
				var safePosition = transform.position;
				var safeRotation = transform.rotation;
				var safeScale = transform.localScale;
				transform.parent = null;
				transform.localPosition = safePosition;
				transform.localRotation = safeRotation;
				transform.localScale = safeScale;
			}
			else
			{
				var safePosition = transform.position;
				var safeRotation = transform.rotation;
				var safeScale = transform.localScale;

				// Make new allocations so we can't get any interweaving refs
				safePosition = new Vector3(safePosition.x, safePosition.y, safePosition.z);
				safeRotation = new Quaternion(safeRotation.x, safeRotation.y, safeRotation.z, safeRotation.w);
				safeScale = new Vector3(safeScale.x, safeScale.y, safeScale.z);

				transform.parent = value.transform;
				transform.localPosition = safePosition;
				transform.localRotation = safeRotation;
				transform.localScale = safeScale;
				// Reactivated only after the new parent and the pose are in place.
				gameObject.SetActive(true);
			}
		}
	}
    #endregion

    #region Public Methods
    /// <summary>
    /// The base class handles only UIRenderUpdateMessage and ignores every other message. The depth
    /// is also written to the panel, and the blocked state depends on whether this module is
    /// fullscreen.
    /// </summary>
    public virtual void HandleMessage(UIMessage coreMessage)
	{
		if (coreMessage is UIRenderUpdateMessage)
		{
			UIRenderUpdateMessage updateMessage = (UIRenderUpdateMessage)coreMessage;
			localRenderDepth = updateMessage.GetModuleDepth();
			if (myPanel != null)
			{
				myPanel.depth = localRenderDepth;
			}
			visuallyBlocked = updateMessage.IsVisuallyBlocked(isFullscreen);
			HandleVisibility();
		}
	}

	public UIModule[] GetChildren()
	{
		return children.ToArray();
	}

	/// <summary>
	/// Follows the last child down the tree. For example, if A has children [B, C] and C has [D],
	/// the result is D. A null last child stops the walk at the current module.
	/// </summary>
	public UIModule GetRightMostLeaf()
	{
		if (children != null && children.Count > 0)
		{
			var lastChild = children[children.Count - 1];
			if (lastChild != null)
			{
				return lastChild.GetRightMostLeaf();
			}
		}
		return this;
	}

	/// <summary>
	/// Asks the UIManager singleton about this module's parent, not about the module itself.
	/// </summary>
	public bool IsOnSleepingBranch()
	{
		UIManager manager = LazySingletonBehavior<UIManager>.Instance;
		return manager.IsSleepingRoot(this.TreeParent);
	}

	public virtual void OnSleep()
	{
		return;
	}

	/// <summary>
	/// The loop runs from the end backwards and keeps overwriting the index, so it finishes at the
	/// lowest-index priority child. For children [a, p1, b, p2], where p1 and p2 are priority
	/// children, the module goes in at index 1. With no priority child it is appended.
	/// </summary>
	public UIModule AddChild(UIModule module)
	{
		module.DetachFromParent();
		int indexToStartAt = this.children.Count;
		for (int i = this.children.Count - 1; i >= 0; i--)
		{
			if (this.children[i].priority)
			{
				indexToStartAt = i;
			}
		}
		return this.AddChildAtIndex(module, indexToStartAt);
	}

	/// <summary>
	/// Detaches the module first so that it is never listed under two parents. Requires manager to
	/// be non-null, and the child inherits this module's manager.
	/// </summary>
	public UIModule AddChildAtIndex(UIModule module, int index)
	{
		module.DetachFromParent();
		module.manager = manager;
		module.TreeParent = this;
		module.GameObjectParent = this.gameObject;
		children.Insert(index, module);
		manager.DeployMessage(new UIRenderUpdateMessage());
		return module;
	}

	/// <summary>
	/// Inserts the module at this module's own index in its parent, which puts it directly before
	/// this module. If this module is not found, it falls back to AddChild. Requires a TreeParent.
	/// </summary>
	public UIModule AddChildBehindMe(UIModule module)
	{
		List<UIModule> myNeighborhood = this.TreeParent.children;
		for (int i = 0; i < myNeighborhood.Count; i++)
		{
			if (this == myNeighborhood[i])
			{
				return this.TreeParent.AddChildAtIndex(module, i);
			}
		}
		return this.TreeParent.AddChild(module);
	}

	/// <summary>
	/// Leaves children marked onlyPoolWithParent in place. Unlike Pool, it does not check whether
	/// manager is null.
	/// </summary>
	public void PoolChildren()
	{
		PoolChildrenHelper(false);
		manager.DeployMessage(new UIRenderUpdateMessage());
	}

	public void Pool()
	{
		this.PoolHelper();
		if (this.manager != null)
		{
			manager.DeployMessage(new UIRenderUpdateMessage());
		}
	}

	/// <summary>
	/// Works on the array copy from GetChildren, because each PoolHelper call removes its child
	/// from the live list.
	/// </summary>
	private void PoolChildrenHelper(bool poolAll)
	{
		var childrenList = GetChildren();
		for (int i = 0; i < childrenList.Length; ++i)
		{
			var currentChild = childrenList[i];
			if (!poolAll && currentChild.onlyPoolWithParent)
			{
				continue;
			}
			if (childrenList[i] != null)
			{
				childrenList[i].PoolHelper();
			}
		}
	}

	/// <summary>
	/// Order: the OnPooled hook runs first, then every descendant is pooled depth-first, then the
	/// module detaches, notifies the manager, and is either pooled or destroyed.
	/// </summary>
	private void PoolHelper()
	{
		this.OnPooled();
		PoolChildrenHelper(true);
		this.DetachFromParent(leaveChildrenOnParent: false);
		LazySingletonBehavior<UIManager>.Instance.ModuleBeingPooled();
		if (this.shouldPool)
		{
			LazySingletonBehavior<UIManager>.Instance.PoolModule(this);
			this.parent = null;
			this.children.Clear();
		}
		else
		{
			GameObject.Destroy(this.gameObject);
		}
	}

	/// <summary>
	/// Detaches the kept module so PoolChildren cannot reach it, then adds it back with AddChild.
	/// Its new position therefore follows the priority rule, not its old index. In either error
	/// case all children are pooled.
	/// </summary>
	public void PoolAllChildrenExcept(UIModule module)
	{
		if (children.Contains(module))
		{
			if (module != null)
			{
				module.DetachFromParent();
				this.PoolChildren();
				this.AddChild(module);
			}
			else
			{
				log.Error("Why do we have a null module as a child!");
				this.PoolChildren();
			}
		}
		else
		{
			log.Error("This UIModule doesn't actually have specified module");
			this.PoolChildren();
		}
	}

	/// <summary>
	/// With leaveChildrenOnParent, the children move up to the grandparent through AddChild, or are
	/// pooled when there is no TreeParent. The loop uses a copy because each child's detach removes
	/// it from this list. Unparenting at the end also deactivates the GameObject.
	/// </summary>
	public void DetachFromParent(bool leaveChildrenOnParent = false)
	{
		if (leaveChildrenOnParent)
		{
			if (this.TreeParent == null)
			{
				log.Warn("Orphaning these children since there is no TreeParent");
				this.PoolChildren();
			}
			else
			{
				var safeChildrenList = new List<UIModule>(this.children);
				for (int i = 0; i < safeChildrenList.Count; i++)
				{
					var child = safeChildrenList[i];
					child.DetachFromParent();
					this.TreeParent.AddChild(child);
				}
			}
		}
		if (this.parent != null)
		{
			this.parent.children.Remove(this);
		}
		this.TreeParent = null;
		this.GameObjectParent = null;
	}
	#endregion

	#region Virtual Methods
	protected virtual void OnPooled()
	{ }
	#endregion

	#region Protected Methods
	/// <summary>
	/// Returns true only when the state actually changes. representationOn is updated even when no
	/// representation object is assigned.
	/// </summary>
	protected bool SetRepresentationActive(bool setActive)
	{
		if (setActive == this.representationOn)
		{
			return false;
		}
		else
		{
			this.representationOn = setActive;
			if (representation != null)
			{
				representation.SetActive(representationOn);
			}
			shouldRefreshOnLateUpdate = true;
			return true;
		}
	}

	/// <summary>
	/// Visibility is checked every frame. Contained module widgets get a manual Update and
	/// LateUpdate only in frames where the representation toggled, and only while they are active
	/// in the hierarchy.
	/// </summary>
	protected virtual void LateUpdate()
	{
		HandleVisibility();
		if (shouldRefreshOnLateUpdate)
		{
			for (int i = 0; i < containedModuleWidgets.Count; i++)
			{
				var moduleWidget = containedModuleWidgets[i];
				if (moduleWidget != null
					&& moduleWidget.ThisGameObject.activeInHierarchy)
				{
					moduleWidget.Update();
					moduleWidget.LateUpdate();
				}
			}

			if (this.myPanel != null)
			{
				this.myPanel.Refresh();
			}

		}
		shouldRefreshOnLateUpdate = false;
	}

	/// <summary>
	/// Triggers start only when the representation has just turned on. A coroutine cannot start on
	/// an inactive object, so that case is only logged.
	/// </summary>
	protected virtual void HandleVisibility()
	{
		var updatedRepIfApplicable = this.SetRepresentationActive(this.Visible);
		if (updatedRepIfApplicable && this.representationOn)
		{
			if (this.gameObject.activeInHierarchy)
			{
				StartCoroutine(HandleVisibilityTriggers());
			}
			else
			{
				log.Debug(name + " HandleVisibility cannot execute triggers. Rep is on but we're disabled in the scene");
			}
		}
	}

	/// <summary>
	/// Waits until the end of the frame and then checks Visible again, because the module may have
	/// been hidden in the meantime. Each trigger invocation is awaited before the next one is
	/// popped.
	/// </summary>
	protected IEnumerator HandleVisibilityTriggers()
	{
		yield return new WaitForEndOfFrame();
		if (this.Visible)
		{
			var gameRoot = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
			if (gameRoot != null)
			{
				var activeModel = gameRoot.GetGameModel();
				if (activeModel.activeScenario != null)
				{
					if (activeModel.GameInitialized)
					{
						var moduleTriggers = activeModel.activeScenario.GetTriggersForEvent(GetTriggerEventForModuleType(this), false);

						while (moduleTriggers.Count > 0)
						{
							var trigger = moduleTriggers.Pop();
							var invocation = new ActionEngine.ActionInvocation(activeModel.Environment, trigger);
							yield return invocation.Run();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// The first matching type wins, so the order of the checks matters if any of these types
	/// derive from one another. Any other module maps to the generic activated event.
	/// </summary>
	public static StatusEffectEvent GetTriggerEventForModuleType(UIModule module)
	{
		if (module is GolemInfoOverviewModuleV6)
		{
			return StatusEffectEvent.StatusEffectEvent_OnUIModuleGolemInfo;
		}
		else if (module is GolemMovementModuleV6)
		{
			return StatusEffectEvent.StatusEffectEvent_OnUIModuleGolemMoveInfo;
		}
		else if (module is GolemAbilityModuleV6)
		{
			return StatusEffectEvent.StatusEffectEvent_OnUIModuleGolemAbilityInfo;
		}
		else if (module is AncientOneOverviewV6)
		{
			return StatusEffectEvent.StatusEffectEvent_OnUIModuleAncientOneInfo;
		}
		else if (module is KnightOverviewModuleV6)
		{
			return StatusEffectEvent.StatusEffectEvent_OnUIModuleKnightInfo;
		}
		else if (module is GolemKnightModuleV7)
		{
			return StatusEffectEvent.StatusEffectEvent_OnUIModuleKnightAbilityInfo;
		}
		else if (module is GolemAbilityTargetingInfoModuleV6)
		{
			return StatusEffectEvent.StatusEffectEvent_OnUIModuleGolemAbilityTargeting;
		}
		else if (module is RegionInfoModuleV7)
		{
			return StatusEffectEvent.StatusEffectEvent_OnUIModuleRegionInfo;
		}
		else
		{
			return StatusEffectEvent.StatusEffectEvent_OnUIModuleActivated;
		}
	}

	/// <summary>
	/// Caches the panel, the widget lists and the depth range. It syncs representationOn with the
	/// real active state, so the next SetRepresentationActive compares against what is actually
	/// shown.
	/// </summary>
	public void SetupRepresentaiton()
	{
		
		this.myPanel = GetComponent<UIPanel>();

		containedModuleWidgets = UITools.GetAllUIModuleWidgetsOnThisAndChildren(gameObject);
		containedWidgets = UITools.GetAllUIWidgetsOnThisAndChildren(gameObject);
		if (containedWidgets.Count > 0)
		{
			if (myPanel == null)
			{
				log.Warn("Modulue has UIWidgets but no Panel, was this intended?");
			}
		}
		localDepthMinMax = UITools.GetDepthMinMaxOnUIWidgets(containedWidgets);
		representationOn = representation != null && representation.activeInHierarchy;
	}

    #endregion

    #region (Static) Public Methods
    /// <summary>
    /// Tries the pool first. A reused module has visuallyBlocked and hidden cleared; when a prefab
    /// name is given, anchor-created objects are destroyed and the position is reset from the
    /// prefab. Without a prefab name, a bare GameObject is created and marked as not to be pooled.
    /// Exceptions are logged and rethrown.
    /// </summary>
    public static T GetModuleByType<T>(string fromPrefab = null) where T : UIModule
	{
		T module = null;
		try
		{
			var cmodule = LazySingletonBehavior<UIManager>.Instance.GetModuleIfPooled<T>();
			if (cmodule == null)
			{
				if (!string.IsNullOrEmpty(fromPrefab))
				{
					var prefab = LazySingletonBehavior<UIManager>.Instance.GetModulePrefab(fromPrefab);
					if (prefab == null) { log.Error("Couldn't Load Prefab " + fromPrefab); }
					GameObject moduleObj = GameObject.Instantiate(prefab) as GameObject;
					module = moduleObj.GetComponent<T>();
				}
				else
				{
					module = new GameObject(typeof(T).Name).AddComponent<T>();
					module.shouldPool = false;
				}

				if (module == null)
				{
					log.Error("Loaded prefab but couldn't get the module! Are you sure T is the correct type?");
				}
			}
			else
			{
				module = cmodule.GetComponent<T>();

				// Fixes bug where reused modules won't display
				module.visuallyBlocked = false;
				module.hidden = false;

				if (!string.IsNullOrEmpty(fromPrefab))
				{
					RefreshRecursive(cmodule.transform);
					var prefab = LazySingletonBehavior<UIManager>.Instance.GetModulePrefab(fromPrefab);
					if (prefab != null)
					{
						module.transform.position = (prefab as GameObject).transform.position;
					}
				}
			}
			// Runs on every path, whether the module was pooled, instantiated or newly built.
			module.SetupRepresentaiton();
		}
		catch (Exception e)
		{
			log.Error("Failed to load " + fromPrefab + "!!!!!\n" + e.StackTrace);
			throw e;
		}
		return module;
	}
	#endregion

	#region (Static) Protected Methods
	/// <summary>
	/// Walks the whole transform subtree depth-first and destroys the objects created by anchors
	/// that were not auto-instantiated.
	/// </summary>
	static void RefreshRecursive(Transform transform)
	{
		var anchor = transform.gameObject.GetComponent<UIWidgetAnchor>();
		if (anchor != null && !anchor.AutoInstantiated && anchor.ObjectCreated)
		{
			anchor.DestroyCreatedObject();
		}
		for (int i = 0; i < transform.childCount; i++)
		{
			RefreshRecursive(transform.GetChild(i));
		}
	}
    #endregion
}
