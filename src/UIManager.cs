/*
 * Runs a Unity scene's UI as a tree of UIModule components under one manager object and routes
 * UIMessage objects through that tree. DeployMessage walks the active tree depth-first, children
 * before parents and last child first, and stops at the first module that sets Consumed. A second
 * tree of sleeping modules gets only render updates, and those arrive already marked as visually
 * blocked. Modules are cached by exact runtime type for reuse, and prefabs load through Resources.
 * The message classes after the manager carry scans, button presses, control-card input, account
 * and game events to the modules that handle them.
 */
using System;
using System.Collections.Generic;
using ZENVORIA.Logging;
using UnityEngine;
using GolemArcana;

/// <summary>
/// Single UI manager reached through the LazySingletonBehavior base, whose _instance field the
/// static ShowRemotePlayFeatures property reads directly.
/// </summary>
public class UIManager : LazySingletonBehavior<UIManager>
{
	//ILog for the UIManager
	ILog log = Logger.GetLogger("UIManager");

	/// <summary>
	/// These three stacks run in parallel with one frame per nested DeployMessage call, so a
	/// message deployed from inside a HandleMessage gets its own trace and the outer trace resumes
	/// when it returns. They are only pushed and popped while displayHandleMessageLog is true.
	/// </summary>
	private Stack<string> currentMessage = new Stack<string>();
	private Stack<string> consumedMessageOwner = new Stack<string>();
	private Stack<string> visitedModules = new Stack<string>();

	private bool displayHandleMessageLog = false;
	private bool showRemotePlayFeatures = false;

	/// <summary>
	/// Toggling the flag throws away any trace frames already on the stacks, so a dispatch already
	/// running starts again with empty stacks.
	/// </summary>
	public bool LogMessageHandling {
		get {
			return displayHandleMessageLog;
		}
		set {
			displayHandleMessageLog = value;
			if (currentMessage.Count > 0)
			{
				currentMessage.Clear();
				consumedMessageOwner.Clear();
				visitedModules.Clear();
			}
		}
	}

	/// <summary>
	/// Returns false when no instance exists yet. The setter does nothing without an instance and
	/// broadcasts a GenericTextMessage only when the value actually changes, so setting the same
	/// value twice sends one message.
	/// </summary>
	public static bool ShowRemotePlayFeatures 
	{
		get {
			
			if(_instance == null)
				return false;
			
			return _instance.showRemotePlayFeatures;
		}
		
		set {			
			
			if(_instance)
			{		
				if(_instance.showRemotePlayFeatures != value)
				{
					_instance.showRemotePlayFeatures = value;
					// The text goes into the message's progress field; MessageName stays unset for
					// this message type.
					LazySingletonBehavior<UIManager>.Instance.DeployMessage(new GenericTextMessage("UpdateRemoteUIFeatures"));
				}
			}
		}
	}

	/// <summary>
	/// Holds only landscape readings: Update skips portrait, face-up and unknown, so the last
	/// landscape side stays until the device reaches another landscape orientation.
	/// </summary>
	public UnityEngine.DeviceOrientation LastKnownValidOrienation { get; private set; }

	[SerializeField]
	private GameObject moduleAnchor;

	[SerializeField]
	private UICamera mainUICamera;
	public UICamera MainUICamera { get { return mainUICamera; }}

	UIGestures gestures = new UIGestures();
	
	private UIModule root;
	public UIModule Root { get { return root; } }

	/// <summary>
	/// Root of a second tree, apart from root, that holds modules put to sleep. It is created in
	/// Start and recreated in BurnTree, so it is null only before Start runs.
	/// </summary>
	private UIModule sleepingModules;

	/// <summary>
	/// Cache of loaded prefabs keyed by Resources path. BurnTree destroys every value in it.
	/// </summary>
	private Dictionary<string, UnityEngine.Object> prefabPool = new Dictionary<string, UnityEngine.Object>();
	/// <summary>
	/// Inactive modules ready for reuse, keyed by exact runtime type. Each list acts as a first-in,
	/// first-out queue.
	/// </summary>
	private Dictionary<Type, List<UIModule>> modulePool = new Dictionary<Type, List<UIModule>>();

	UnityEngine.DeviceOrientation orientation;

	void Start()
	{
		// The screen never dims, and the manager object survives scene loads, so the same trees
		// and pools persist across scenes.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		DontDestroyOnLoad(gameObject);

		// The sleeping tree has to exist before AddToSleepingModules or a render update can reach
		// it.
		SetSleepingRoot(new GameObject("SleepingModules").AddComponent<UIModule>());
	}
	
	void Update()
	{
		gestures.Update();
		orientation = Input.deviceOrientation;
		if(orientation == DeviceOrientation.LandscapeLeft || orientation == DeviceOrientation.LandscapeRight)
			LastKnownValidOrienation = orientation;
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
	}

	/// <summary>
	/// Unlike BurnTree, hands the active root to its own Pool method and leaves the sleeping tree
	/// and both caches as they are.
	/// </summary>
	public void Clear()
	{
		if(root != null)
		{
			root.Pool();
			root = null;
		}
	}

	public UIModule GetFirstChild<T>()
	{
		return GetFirstChild<T>(root);
	}

	/// <summary>
	/// Pre-order depth-first search that never tests moduleRoot itself. A match needs the exact
	/// type, so a subclass of T is not returned. For example, root with children A(B) and C returns
	/// B before looking at C when T is the type of B.
	/// </summary>
	private UIModule GetFirstChild<T>(UIModule moduleRoot)
	{
		if(moduleRoot != null)
		{
			foreach(UIModule child in moduleRoot.GetChildren())
			{
				if(child != null)
				{
					if(child.GetType() == typeof(T))
						return child;
					
					UIModule grandChild = GetFirstChild<T>(child);
					if(grandChild != null)
						return grandChild;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Destroys both trees and every cached prefab, then builds an empty sleeping root so sleeping
	/// stays usable. The module pool is only emptied here, while ClearPool destroys the pooled
	/// objects.
	/// </summary>
	public void BurnTree()
	{
		if(root != null)
		{
			Destroy(root.gameObject);
			root = null;
		}

		if(sleepingModules != null)
		{
			Destroy(sleepingModules.gameObject);
			SetSleepingRoot(new GameObject("SleepingModules").AddComponent<UIModule>());
		}

		modulePool.Clear();
		foreach(KeyValuePair<string, UnityEngine.Object> pfab in prefabPool)
			Destroy(pfab.Value);
		prefabPool.Clear();
	}

	//sets a new UIModule as the root of the UI tree
	public void SetRoot(UIModule module)
	{
		// Every new root first wipes the old tree, the sleeping tree and the caches. Passing null
		// leaves the manager with no active UI.
		BurnTree();

		root = module;
		if(root == null)
			return;

		// The scale is read before the parent is assigned and written back afterwards, so the
		// module keeps its local scale through the reparenting.
		Vector3 save = module.transform.localScale;
		save = new Vector3(save.x, save.y, save.z);
		
		root.TreeParent = null;
		root.GameObjectParent = moduleAnchor != null ? moduleAnchor : gameObject;
		// Stamps this manager onto the root and every descendant, then a render update lets the
		// new tree lay itself out.
		SetManager(root);

		module.transform.localScale = save;

		DeployMessage(new UIRenderUpdateMessage());
	}

	/// <summary>
	/// Mirrors the setup in SetRoot for the sleeping tree, but sends no render update and burns
	/// nothing first.
	/// </summary>
	void SetSleepingRoot(UIModule module)
	{
		sleepingModules = module;
		if(sleepingModules == null)
			return;


		Vector3 save = module.transform.localScale;
		save = new Vector3(save.x, save.y, save.z);
		
		sleepingModules.TreeParent = null;
		sleepingModules.GameObjectParent = moduleAnchor != null ? moduleAnchor : gameObject;
		SetManager(sleepingModules);

		module.transform.localScale = save;
	}

	public bool IsSleepingRoot(UIModule module)
	{
		return module == sleepingModules;
	}

	//broadcasts a UIMessage
	public void DeployMessage(UIMessage message)
	{
		// A null message is ignored before any trace frame is pushed, so the three stacks stay
		// balanced.
		if(message == null)
			return;

		if(displayHandleMessageLog)
		{
			if(currentMessage.Count > 0)
				log.Debug("UIManager: Deploying New Message " + message.MessageName + ". Pausing previous message: " + currentMessage.Peek());
			else
				log.Debug("UIManager: Deploying New Message: " + message.MessageName);
			
			// Pushes one frame per stack. The empty strings are filled in by DFSDeployMessage and
			// popped again at the end of this call.
			currentMessage.Push(message.MessageName);
			consumedMessageOwner.Push(string.Empty);
			visitedModules.Push(string.Empty);
		}

		// Sends to the active tree first. If a module there consumes the message, the
		// sleeping-tree pass below returns at once, because DFSDeployMessage checks Consumed on
		// entry.
		DFSDeployMessage(root, message);

		//specail case for RenderUpdates
		UIRenderUpdateMessage renderMessage = message as UIRenderUpdateMessage;
		if(renderMessage != null)
		{
			if(displayHandleMessageLog)
				log.Debug("Sending UIRenderUpdateMessage to SleepingModules forcing all to be hidden");

			// IsVisuallyBlocked is sticky, so once set, every sleeping module reads the message as
			// blocked however the flag was before.
			renderMessage.IsVisuallyBlocked(true); //forces all modules in the sleeping tree to stay hidden, including new modules added after the message is deployed.
			DFSDeployMessage(sleepingModules, message);
		}

		if(displayHandleMessageLog)
		{
			string consumedModule = consumedMessageOwner.Pop();
			string visistedModulesLog = visitedModules.Pop();
			
			log.Debug("UIManager: Finished Sending Message: " + currentMessage.Pop());
			log.Debug("UIManager: " + (string.IsNullOrEmpty(consumedModule) ? "NO MODULES" : consumedModule) + " Consumed The Last Message");
			log.Debug("UIManager: UIModule Vist Order For Last Message: [ " + (string.IsNullOrEmpty(visistedModulesLog) ? "NONE" : visistedModulesLog) + " ]");
			
			if(currentMessage.Count > 0)
				log.Debug("UIManager: ressuming preivous message " + currentMessage.Peek());
		}
	}

	/// <summary>
	/// Needs sleepingModules to exist, which Start guarantees. The module is attached under the
	/// sleeping root before its OnSleep runs.
	/// </summary>
	public void AddToSleepingModules(UIModule module)
	{
		sleepingModules.AddChild(module);
		module.OnSleep();
	}

	/// <summary>
	/// Recursive depth-first assignment so that every module in a subtree points back to this
	/// manager. A null module or null child ends that branch.
	/// </summary>
	private void SetManager(UIModule m)
	{
		if(m == null)
			return;

		m.manager = this;
		UIModule[] children = m.GetChildren();
		for(int x = 0; x < children.Length; x++)
			SetManager(children[x]);
	}

	/// <summary>
	/// Post-order walk: all children run before their parent, and siblings run from the last index
	/// down to the first. For root with children A and B, where B has child C, the order is C, B,
	/// A, root. Once any module consumes the message, the remaining siblings and every ancestor are
	/// skipped.
	/// </summary>
	private void DFSDeployMessage(UIModule module, UIMessage message)
	{
		if(module == null || message.Consumed)
			return;

		UIModule[] children = module.GetChildren();
		for(int x = children.Length - 1; x >= 0; x--)
			DFSDeployMessage(children[x], message);

		if(!message.Consumed)
		{
			if(displayHandleMessageLog)
			{
				// Replaces the top frame with the extended visit list, since a Stack cannot edit
				// its top entry in place.
				string tmp = visitedModules.Pop();
				tmp += "{ " + module.gameObject.name + " }, ";
				visitedModules.Push(tmp);
			}

			module.HandleMessage(message);

			if(message.Consumed && displayHandleMessageLog)
			{
				// Overwrites the top frame with the consuming module's name. The popped value is
				// discarded.
				string tmp = consumedMessageOwner.Pop();
				tmp = module.gameObject.name;
				consumedMessageOwner.Push(tmp);
			}
		}
	}

	/// <summary>
	/// Handles modules in the order GetBFSStack pops them, stopping as soon as the message is
	/// consumed.
	/// </summary>
	private void BFSDeployMessage(UIModule module, UIMessage message)
	{
		//do BFS traversal with module stack
		Stack<UIModule> moduleStack = GetBFSStack();

		while(moduleStack.Count > 0)
		{
			if(message.Consumed)
				break;

			UIModule current = moduleStack.Pop();
			current.HandleMessage(message);
		}
	}

	/// <summary>
	/// Queues the tree level by level from root while pushing each module onto a stack, so popping
	/// gives reverse breadth-first order: the deepest level first, root last.
	/// </summary>
	private Stack<UIModule> GetBFSStack()
	{
		Stack<UIModule> moduleStack = new Stack<UIModule>();

		Queue<UIModule> traversalQueue = new Queue<UIModule>();
		traversalQueue.Enqueue(root);

		while(traversalQueue.Count > 0)
		{
			UIModule current = traversalQueue.Dequeue();
			moduleStack.Push(current);

			UIModule[] children = current.GetChildren();

			for(int x = 0; x < children.Length; x++)
				traversalQueue.Enqueue(children[x]);
		}

		return moduleStack;
	}

	/// <summary>
	/// Returns a cached prefab if one is stored under the path, otherwise loads it through
	/// Resources.Load. A loaded prefab is not added to prefabPool here.
	/// </summary>
	public UnityEngine.Object GetModulePrefab(string prefabPathName)
	{
		UnityEngine.Object prefab;
		if(prefabPool.TryGetValue(prefabPathName, out prefab))
			return prefab;

		prefab = Resources.Load(prefabPathName);
		return prefab;
	}

	/// <summary>
	/// Takes the oldest pooled module of exactly type T and reactivates it, or returns null when
	/// none is pooled. Modules pooled under a subclass type are not found under a base type T.
	/// </summary>
	public UIModule GetModuleIfPooled<T>() where T : UIModule
	{
		UIModule module = null;
		List<UIModule> modules;
		if(modulePool.TryGetValue(typeof(T), out modules) && modules.Count > 0)
		{
			module = modules[0];
			modules.RemoveAt(0);
		}

		if(module != null)
			module.gameObject.SetActive(true);
		
		return module;
	}

	/// <summary>
	/// Deactivates the module and appends it to the list for its runtime type, creating the list on
	/// first use.
	/// </summary>
	public void PoolModule(UIModule module)
	{
		Type moduleType = module.GetType();

		List<UIModule> poolModule;
		if(!modulePool.TryGetValue(moduleType, out poolModule))
		{
			poolModule = new List<UIModule>();
			modulePool[moduleType] = poolModule;
		}

		module.gameObject.SetActive(false);
		poolModule.Add(module);
	}

	/// <summary>
	/// Destroys every pooled module's GameObject. A failure is logged and the loop moves on to the
	/// next module, and the pool is emptied at the end.
	/// </summary>
	public void ClearPool()
	{
		if(modulePool != null)
		{
			foreach(KeyValuePair<Type, List<UIModule>> test in modulePool)
			{
				foreach(UIModule module in test.Value)
				{					
					try
					{
						if(module != null && module.gameObject != null)
							GameObject.Destroy(module.gameObject);
					}
					catch(Exception e)
					{
						log.Warn("Error cleaning inactive module " + e.Message);
						log.Warn(e.StackTrace);
					}
				}
			}
			
			modulePool.Clear();
		}
	}

	public void ModuleBeingPooled()
	{
	}
}

//data structure of a message to broadcast
public class UIMessage
{
	protected static ILog log = Logger.GetLogger("UIMessage");

	public virtual string MessageName { get; set; }

	private bool consumed;

	/// <summary>
	/// Consumed is one-way: the setter ORs with the stored value, so once it is true, assigning
	/// false leaves it true.
	/// </summary>
	public bool Consumed 
	{ 
		get {
			return consumed;
		} 
		set
		{
			consumed = value || consumed;
		} 
	}
}

/// <summary>
/// Render pass state that modules share as the message moves through the tree: a counting-down
/// module depth, a representation depth, and a sticky fullscreen-blocked flag.
/// </summary>
public class UIRenderUpdateMessage : UIMessage
{
	private int moduleDepth;
	private int representationDepth;

	private bool visuallyBlocked;

	public UIRenderUpdateMessage()
	{
		this.MessageName = "UIRenderUpdateMessage";
	}

	/// <summary>
	/// Post-decrement: it returns the current value, then lowers it. After SetModuleDepth(10),
	/// successive calls return 10, 9, 8.
	/// </summary>
	public int GetModuleDepth()
	{
		return moduleDepth--;
	}

	public int GetRepresentationDepth()
	{
		return representationDepth;
	}

	public void SetNextRepresentationDepth(int nextRepresentationDepth)
	{
		representationDepth = nextRepresentationDepth;
	}

	//Set to true if a module will cover the ENTIRE screen - NOTE must be called after SetRepresentationDepth is called
	public bool IsVisuallyBlocked(bool fullscreen)
	{
		bool tmp = visuallyBlocked;
		visuallyBlocked = fullscreen || visuallyBlocked;
		return tmp;
	}

	public void SetModuleDepth(int depth)
	{
		moduleDepth = depth;
	}
}

public class LanguageChangedMessage : UIMessage
{
	public UnityEngine.SystemLanguage currentLanguage;
	
	public LanguageChangedMessage(UnityEngine.SystemLanguage newLanguage) : base()
	{
		currentLanguage = newLanguage;
	}
}

/// <summary>
/// Carries an account event. The name stays AccountCreatedMessage for every state.
/// </summary>
public class AccountStateChangedMessage : UIMessage
{
	public enum State : int
	{
		CREATED = 0,
		SIGN_IN,
		SIGN_OUT,
		JOB_FAILED,
		LINK,
		VALIDATE,
	}

	public Account Account { get; private set; }
	public State AccountState { get; private set; }

	public AccountStateChangedMessage(Account createdAccount, State state) : base()
	{
		MessageName = "AccountCreatedMessage";

		Account = createdAccount;
		AccountState = state;
	}

	/// <summary>
	/// Returns false whenever the message has no account, even if the argument is null as well.
	/// Otherwise it compares with ==.
	/// </summary>
	public bool IsFromAccount(Account account)
	{
		if(Account == null)
			return false;

		return account == Account;
	}
}

/// <summary>
/// Seat selection or change for a player. Exactly one constructor fills PositionInvitation, and
/// IsPositionInvitation tells the two kinds apart.
/// </summary>
public class PlayerPositionMessage : UIMessage
{
	public enum State : int 
	{
		SELECT = 0,
		DESELECT,
		BACK,
		CHANGE,
	};

	public QRCodeScenarioInvite PositionInvitation { get; private set; }
	public bool DoSelect { get { return SelectAction == State.SELECT; } }
	public bool IsPositionInvitation { get { return PositionInvitation != null; } }
	public State SelectAction { get; private set; }
	public string AccountId { get; private set; }
	public string NetworkId { get; private set; }
	public string PlayerName { get; private set; }
	public int PositionIndex { get; private set; }
	
	/// <summary>
	/// Built from a scanned invitation: the seat comes from the invitation, the action is always
	/// SELECT, and the account and player name stay empty.
	/// </summary>
	public PlayerPositionMessage(QRCodeScenarioInvite positionInvitation, string networkId) : base()
	{
		MessageName = "AccountPlayerPositionMessage";

		AccountId = string.Empty;
		NetworkId = networkId;
		PlayerName = string.Empty;
		PositionIndex = positionInvitation.PlayerPosition;
		SelectAction = State.SELECT;
		PositionInvitation = positionInvitation;
	}

	/// <summary>
	/// Direct form with no invitation, so IsPositionInvitation is false.
	/// </summary>
	public PlayerPositionMessage(string accountId, string networkId, string playerName, int position, State state)
	{
		MessageName = "AccountPlayerPositionMessage";
		
		AccountId = accountId;
		NetworkId = networkId;
		PlayerName = playerName;
		PositionIndex = position;
		SelectAction = state;
		PositionInvitation = null;
	}
}

public class GenericTextMessage : UIMessage
{
	public string progress;

	public GenericTextMessage(string state) : base()
	{
		progress = state;
	}
}

public class RemotePlayMessage : UIMessage
{
	public string gameID;

	public RemotePlayMessage(string gameIdentifier) : base()
	{
		gameID = gameIdentifier;
	}
}

public class ArmySelectedMessage : UIMessage
{
	public ArmyMakeup Makeup { get; private set; }
	public string PlayerId { get; private set; }
	public int ArmyIndex { get; private set; }

	public ArmySelectedMessage(ArmyMakeup selectedMakeup, string playerId, int index) : base()
	{
		MessageName = "ArmySelectedMessage";

		Makeup = selectedMakeup;
		PlayerId = playerId;
		ArmyIndex = index;
	}
}

/// <summary>
/// The two-argument constructor supplies a default ButtonMessage in place of a button. A null golem
/// list is logged as an error, but the message is still built.
/// </summary>
public class GolemScanMessage : UIMessage
{
	private ButtonMessage buttonModifier = null;
	private OIDCode code = null;
	private List<Golem> golems = null;

	ILog log = Logger.GetLogger("UIMessage.GolemScanMessage");

	/// <summary>
	/// A null buttonModifier reads as neither button held.
	/// </summary>
	public bool InfoHeld { get { return buttonModifier != null && buttonModifier.InfoHeld; } }
	public bool ConfirmHeld { get { return buttonModifier != null && buttonModifier.ConfirmHeld; } }

	public List<Golem> Golems { get { return golems; } }
	public OIDCode Code { get { return code; } }

	public GolemScanMessage(List<Golem> golems, OIDCode code) : base()
	{
		Initialize(golems, code, new ButtonMessage());
	}

	public GolemScanMessage(List<Golem> golems, OIDCode code, ButtonMessage buttonModifier) : base()
	{
		Initialize(golems, code, buttonModifier);
	}

	private void Initialize(List<Golem> golems, OIDCode code, ButtonMessage buttonModifier)
	{
		MessageName = "GolemScanMessage";

		this.buttonModifier = buttonModifier;
		this.golems = golems;
		this.code = code;

		if(golems == null)
			log.Error("NO GOLEMS PROVIDED!");
	}
}

/// <summary>
/// Only one of golems or regions is set, depending on the constructor used, and IsGolems or
/// IsRegions reports which. SetAsPrimaryParticipant may add the participant afterwards.
/// </summary>
public class ScanMessage : UIMessage
{
	private ButtonMessage buttonModifier = null;
	private OIDCode code = null;
	private List<Golem> golems = null;
	private List<Region> regions = null;
	private ICombatParticipant primaryParticipant = null;

	public bool InfoHeld { get { return buttonModifier != null && buttonModifier.InfoHeld; } }
	public bool ConfirmHeld { get { return buttonModifier != null && buttonModifier.ConfirmHeld; } }

	public OIDCode Code { get { return code; } }

	public bool IsGolems { get { return golems != null; } }
	public bool IsRegions { get { return regions != null; } }
	public bool HasPrimaryParticipant { get { return primaryParticipant != null; } }
	public List<Golem> Golems { get { return golems; } }
	public List<Region> Regions { get { return regions; } }
	public ICombatParticipant PrimaryParticipant { get { return primaryParticipant; } }

	public ScanMessage(List<Golem> golems, OIDCode code, ButtonMessage buttonModifier) : base()
	{
		this.golems = golems;
		SetData(code, buttonModifier);
	}

	public ScanMessage(List<Region> regions, OIDCode code, ButtonMessage buttonModifier) : base()
	{
		this.regions = regions;
		SetData(code, buttonModifier);
	}

	private void SetData(OIDCode code, ButtonMessage buttonModifier)
	{
		this.code = code;
		this.buttonModifier = buttonModifier;
	}

	public void SetAsPrimaryParticipant(ICombatParticipant primaryParticipant)
	{
		this.primaryParticipant = primaryParticipant;
	}
}

/// <summary>
/// The field initializers are replaced by SetData, since the constructor always calls it.
/// </summary>
public class ObjectSelectMessage : UIMessage
{
	private ButtonMessage buttonModifier = new ButtonMessage();
	
	private OIDCode code = new OIDCode(-1);

	private Golem golem = null;
	private Construct construct = null;
	private Region region = null;
	private Relic relic = null;

	public bool InfoHeld { get { return buttonModifier != null && buttonModifier.InfoHeld; } }
	public bool ConfirmHeld { get { return buttonModifier != null && buttonModifier.ConfirmHeld; } }
	
	public ButtonMessage ButtonModifier { get { return buttonModifier; } }
	public OIDCode Code { get { return code; } }
	
	public bool IsGolem { get { return Golem != null; } }
	public bool IsRegion { get { return Region != null; } }
	public bool IsRelic { get { return Relic != null; } }
	public bool IsConstruct { get { return Construct != null; } }
	/// <summary>
	/// Checks golem, then region, then construct. A relic is never returned as Target.
	/// </summary>
	public ICombatParticipant Target { get { return IsGolem ? Golem :
												    IsRegion ? Region :
												    IsConstruct ? Construct :
												    null; } }
	public Golem Golem { get { return golem; } }
	public Relic Relic { get { return relic; } }
	public Construct Construct { get { return construct; } }
	public Region Region { get { return region; } }

	/// <summary>
	/// A region is its own location, a golem or construct gives its CurrentLocation, and a relic or
	/// unknown object gives null.
	/// </summary>
	public Region Location { get { return IsRegion ? Region :
												IsGolem ? Golem.CurrentLocation :
												IsConstruct ? Construct.CurrentLocation :
												null; } }

	public ObjectSelectMessage(ICombatParticipant selectedObject, OIDCode code, ButtonMessage buttonModifier = null) : base()
	{
		SetData(selectedObject, code, buttonModifier);
	}

	/// <summary>
	/// Sorts the object into exactly one typed field. A null code is derived from that object's
	/// OIDCode. An object of none of the four types leaves every typed field null and keeps any
	/// code it was given.
	/// </summary>
	private void SetData(ICombatParticipant selectedObject, OIDCode code, ButtonMessage buttonModifier)
	{
		if(selectedObject is Construct)
		{
			construct = selectedObject as Construct;
			if(code == null)
				code = new OIDCode(construct.OIDCode);
		}
		else if(selectedObject is Golem)
		{
			golem = selectedObject as Golem;
			if(code == null)
				code = new OIDCode(golem.OIDCode);
		}
		else if(selectedObject is Relic)
		{
			relic = selectedObject as Relic;
			if(code == null)
				code = new OIDCode(relic.OIDCode);
		}
		else if(selectedObject is Region)
		{
			region = selectedObject as Region;
			if(code == null)
				code = new OIDCode(region.OIDCode);
		}

		if(buttonModifier == null)
			buttonModifier = new ButtonMessage();

		this.buttonModifier = buttonModifier;
		this.code = code;
	}

	public override string ToString()
	{
		string tmp = "ObjectSelectMessage: [ ";
		string isGolem = "{ IsGolem: " + IsGolem.ToString() + " }, ";
		string isRegion = "{ IsRegion: " + IsRegion.ToString() + " }, ";
		
		return tmp + isGolem + isRegion;
	}
}

/// <summary>
/// One button event: Clicked properties need pressed false and Held properties need pressed true,
/// each matched against a ButtonTypes value.
/// </summary>
public class ButtonMessage : UIMessage
{
	private string deviceSource;
	private int button;
	private bool pressed;
	
	public string Device { get { return deviceSource; } }
	public bool ConfirmClicked { get { return pressed == false && button == (int)ButtonTypes.Confirm; } }
	public bool CancelClicked { get { return pressed == false && button == (int)ButtonTypes.Cancel; } }
	public bool InfoClicked { get { return pressed == false && button == (int)ButtonTypes.Info; } }
	public bool DeepDiveClicked { get { return pressed == false && button == (int)ButtonTypes.DeepDive; } }
	
	public bool ConfirmHeld { get { return pressed == true && button == (int)ButtonTypes.Confirm; } }
	public bool CancelHeld { get { return pressed == true && button == (int)ButtonTypes.Cancel; } }
	public bool InfoHeld { get { return pressed == true && button == (int)ButtonTypes.Info; } }
	public bool DeepDiveHeld { get { return pressed == true && button == (int)ButtonTypes.DeepDive; } }
	
	/// <summary>
	/// Buttons that on-screen controls send by name. The pen's far button is its cancel button.
	/// </summary>
	public enum ButtonType
	{
		ButtonType_Far = ButtonTypes.Cancel,
	}

	public ButtonMessage(string source, ButtonType button, bool pressed) : this(source, (int)button, pressed)
	{
	}

	public ButtonMessage(string source, int button, bool pressed = false) : base()
	{
		MessageName = "ButtonMessage";
		
		this.deviceSource = source;
		this.button = button;
		this.pressed = pressed;
	}
	
	/// <summary>
	/// Defaults to the source text NO SOURCE, button -1 and not pressed.
	/// </summary>
	public ButtonMessage() : base()
	{
		MessageName = "ButtonMessage";
		
		this.deviceSource = "NO SOURCE";
		this.button = -1;
		this.pressed = false;
	}
}

/// <summary>
/// Every button property reads code.ControlCardButton, so the message needs a non-null code.
/// </summary>
public class ControlCardMessage : UIMessage
{
	private string deviceSource;
	
	private OIDCode code = null;
	private ButtonMessage buttonModifier = null;

	private int luckyCharmNumber = -1;
	
	public bool InfoPressed { get { return buttonModifier != null && buttonModifier.InfoClicked; } }
	public bool ConfirmPressed { get { return buttonModifier != null && buttonModifier.ConfirmClicked; } }
	
	public string Device { get { return deviceSource; } }
	public bool EndTurn { get { return code.ControlCardButton == ControlCardButton.ControlCard_EndTurn; } }
	public bool AncientOne { get { return code.ControlCardButton == ControlCardButton.ControlCard_AncientOnes; } }
	public bool AOLeft { get { return code.ControlCardButton == ControlCardButton.ControlCard_AO_Left; } }
	public bool AORight { get { return code.ControlCardButton == ControlCardButton.ControlCard_AO_Right; } }
	public bool Map { get { return code.ControlCardButton == ControlCardButton.ControlCard_Map; } }
	public bool GALogo { get { return code.ControlCardButton == ControlCardButton.ControlCard_GALogo; } }
	public bool MainMenu { get { return code.ControlCardButton == ControlCardButton.ControlCard_MainMenu; } }
	public bool Armies { get { return code.ControlCardButton == ControlCardButton.ControlCard_Armies; } }
	public bool ArmiesLeft { get { return code.ControlCardButton == ControlCardButton.ControlCard_Armies_Left; } }
	public bool ArmiesRight { get { return code.ControlCardButton == ControlCardButton.ControlCard_Armies_Right; } }
	
	public bool AnyDiceCardButton { get { return code.ControlCardButton == ControlCardButton.ControlCard_GALogo ||
												code.ControlCardButton == ControlCardButton.ControlCard_MainMenu ||
												code.ControlCardButton == ControlCardButton.ControlCard_Dice_Enter ||
												code.ControlCardButton == ControlCardButton.ControlCard_Dice_Clear ||
												code.ControlCardButton == ControlCardButton.ControlCard_Dice_EnterDice_Text ||
												code.ControlCardButton == ControlCardButton.ControlCard_Dice_EnterDice_Image; } }
	
	public bool DiceEnterButton{ get { return code.ControlCardButton == ControlCardButton.ControlCard_Dice_Enter; } }
	public bool DiceClearButton{ get { return code.ControlCardButton == ControlCardButton.ControlCard_Dice_Clear; } }
	public bool EnterDieRollText{ get { return code.ControlCardButton == ControlCardButton.ControlCard_Dice_EnterDice_Text; } }
	public bool EnterDieRollImage{ get { return code.ControlCardButton == ControlCardButton.ControlCard_Dice_EnterDice_Image; } }
	/// <summary>
	/// Inclusive range test over the ten digit values from EnterDice_0 to EnterDice_9.
	/// </summary>
	public bool EnteredDie{ get { return (int)code.ControlCardButton >= (int)ControlCardButton.ControlCard_Dice_EnterDice_0 && (int)code.ControlCardButton <= (int)ControlCardButton.ControlCard_Dice_EnterDice_9; } }
	/// <summary>
	/// Offset from EnterDice_0: a code that is EnterDice_0 plus 7 gives 7.
	/// </summary>
	public int DieNumber{ get { return code.ActualCode - (int)ControlCardButton.ControlCard_Dice_EnterDice_0; } }

	/// <summary>
	/// Lucky charms are numbered 1 to 5, and -1 means none. Index is number minus 1, so charm 3 has
	/// index 2.
	/// </summary>
	public bool LuckyCharm { get { return luckyCharmNumber != -1; } }
	public int LuckCharmNumber { get { return luckyCharmNumber; } }
	public int LuckCharmIndex { get { return luckyCharmNumber - 1; } }
	
	public ControlCardMessage(OIDCode code, string source, int buttonModifier) : base()
	{
		MessageName = "ControlCardMessage";
		
		deviceSource = source;
		this.code = code;
		
		// A scan that is not a control card is logged as an error, but the message is still built
		// from it.
		if(this.code.CodeType != OIDCodeType.OIDCode_ControlCard)
			log.Error("ControlCardMessage created with Non-ControlCard scan " + this.code.RootCode);

		switch(this.code.ControlCardButton)
		{
			case ControlCardButton.ControlCard_LuckyCharm_1:
				luckyCharmNumber = 1;
				break;
			case ControlCardButton.ControlCard_LuckyCharm_2:
				luckyCharmNumber = 2;
				break;
			case ControlCardButton.ControlCard_LuckyCharm_3:
				luckyCharmNumber = 3;
				break;
			case ControlCardButton.ControlCard_LuckyCharm_4:
				luckyCharmNumber = 4;
				break;
			case ControlCardButton.ControlCard_LuckyCharm_5:
				luckyCharmNumber = 5;
				break;
		}
		
		// A value of -1 gets a default ButtonMessage. Any other value becomes a pressed button
		// from the same source.
		if(buttonModifier == -1)
			this.buttonModifier = new ButtonMessage();
		else
			this.buttonModifier = new ButtonMessage(source, buttonModifier, true);
	}
}

/// <summary>
/// Wraps a raw or parsed code. A missing button gets a default ButtonMessage.
/// </summary>
public class OIDCodeMessage : UIMessage
{
	private ButtonMessage buttonModifier = null;
	private OIDCode code = null;
	
	private bool blocked = false;
	
	public ButtonMessage ButtonModifier { get { return buttonModifier; } }
	public OIDCode Code { get { return code; } }
	
	public bool Block
	{
		get
		{
			return blocked;
		}
		
		// Block also sets Consumed, which stops DeployMessage. Because Consumed is one-way,
		// setting Block back to false clears blocked, but the message stays consumed.
		set
		{
			blocked = value;
			Consumed = value;
		}
	}
	
	public OIDCodeMessage(int rawCode, ButtonMessage buttonModifier = null) : base()
	{
		code = new OIDCode(rawCode);

		if(buttonModifier == null)
			this.buttonModifier = new ButtonMessage();
		else
			this.buttonModifier = buttonModifier;
	}

	public OIDCodeMessage(OIDCode code, ButtonMessage buttonModifier = null) : base()
	{
		this.code = code;
		
		if(buttonModifier == null)
			this.buttonModifier = new ButtonMessage();
		else
			this.buttonModifier = buttonModifier;
	}
}

/// <summary>
/// Reports a finished ability with its targeting info. IsDryRun defaults to false.
/// </summary>
public class AbilityDoneMessage : UIMessage
{
	private TargetingInfo targetInfo;
	private bool isDryRun;
	
	public TargetingInfo TargetInfo { get { return targetInfo; } }
	public bool IsDryRun { get { return isDryRun; } }

	public AbilityDoneMessage(TargetingInfo tinfo, bool isDryRun=false) : base()
	{
		MessageName = "AbilityDoneMessage";
		
		targetInfo = tinfo;
		this.isDryRun = isDryRun;
	}
}

/// <summary>
/// The module name travels with the message for logging only.
/// </summary>
public class UIDoneMessage : UIMessage
{
	public string DebugModuleName { get; private set; }

	public UIDoneMessage(string moduleName) : base()
	{
		DebugModuleName = moduleName;
		MessageName = "UIDoneMessage";
	}
}

/// <summary>
/// Carries the primary die result.
/// </summary>
public class RollDiceMessage : UIMessage
{
	private int primaryDieRoll;
	public int PrimaryDieRoll { get { return primaryDieRoll; } }
	
	public RollDiceMessage(int primaryDieRoll) : base()
	{
		MessageName = "RollDiceMessage";
		
		this.primaryDieRoll = primaryDieRoll;
	}
}

/// <summary>
/// Carries the ability, the charge data and whether the attacker is the owner, so receivers can
/// evaluate a charge.
/// </summary>
public class EvaluateChargeMessage : UIMessage
{
	public Ability Ability { get { return ability; } }
	public ChargeAction.ChargeData ChargeData { get { return chargeData; } }
	public bool IsAttackerOwner { get { return isAttackerOwner; } }

	Ability ability;
	ChargeAction.ChargeData chargeData;
	bool isAttackerOwner;

	public EvaluateChargeMessage(Ability ability, ChargeAction.ChargeData chargeData, bool isAttackerOwner): base()
	{
		MessageName = "EvaluateChargeMessage";

		this.ability = ability;
		this.chargeData = chargeData;
		this.isAttackerOwner = isAttackerOwner;
	}
}
