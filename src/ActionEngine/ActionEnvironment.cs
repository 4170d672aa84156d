/* A named collection of Actions.  Acts much like "System" */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using ZENVORIA.Logging;

namespace ActionEngine {
	/// <summary>
	/// Marker attribute specifies the scriptable members of classes to the
	/// reflective ActionEnvironment. This attribute must be placed naxt to
	/// a member before any actions from that member are exposed to the
	/// ActionEnvironment. For APIs where you don't need logical operators on
	/// your actions, it is better to use InlineExposed which does not
	/// create a seperate Action type for each member's Action subclass.
	/// </summary>
	[AttributeUsage(	AttributeTargets.Class |
						AttributeTargets.Method |
						AttributeTargets.Property,
						AllowMultiple=false)]
	public class ActionCapture : Attribute
	{
		public ActionCapture() {
		}
		
		public string Note {
			get;
			set;
		}
		
		public string Category {
			get;
			set;
		}

        /// <summary>
        /// If specified, marshal values to the destination type before
        /// invoking on the object.
        /// </summary>
        public Type ResultType {
            get;
            set;
        }
	}

    /// <summary>
    /// Exposes a class for reflective parsing. This class must contain
    /// at least one member with the [ActionCapture] attribute. Each
    /// captured member may have arguments.  This Action will capture
    /// a type as a thing with Parameterize and Invoke methods.  Set
    /// BindingFlags to capture non-public members and members other
    /// then field and properties.
    /// </summary>
    /// <example>
    /// [Actions]
    /// public class Hero {
    ///		[Action]
    ///     public void Greet() {
    ///			Debug.Log("Hello");
    ///		}
    /// }
    /// </example>
	[AttributeUsage(AttributeTargets.All, AllowMultiple=false)]
    public class ActionExposedAttribute : Attribute
	{
		public ActionExposedAttribute() {
            BindingFlags = (BindingFlags.Public | BindingFlags.NonPublic |
							BindingFlags.Static | BindingFlags.DeclaredOnly);
		}
		
		public bool CaptureAll {
			get;
			set;
		}
		
		public BindingFlags BindingFlags {
			get;
			set;
		}
	}
	
	/// <summary>
	/// Top-level container for all global actions and variables. This
	/// is a singleton so that there can be any number of component objects
	/// linked to a single environment.
	/// </summary>
	public class ActionEnvironment : SceneSingletonBehavior<ActionEnvironment>
	{
        public struct ActionDef
        {
            public string name;
            public string category;
            public Type resultType;
            public ActionFactory factory;
        }

        private static ILog log = Logger.GetLogger("ActionEnvironment");

		private Dictionary<string, Dictionary<string,object>> variables = new Dictionary<string, Dictionary<string, object>>();
		private Dictionary<string, ActionDef> actions = new Dictionary<string, ActionDef>();
		
		[UnityEngine.SerializeField]
		private bool autoInitialize = true;

		public bool Initialized { get; private set; }

		public override void OnDestroy ()
		{
			this.variables.Clear();
			this.actions.Clear();
			base.OnDestroy ();
		}

		public override void Awake()
		{
			Initialized = false;
			// Both the component and its GameObject survive scene loads, so declared actions and
			// variables persist across scenes until OnDestroy clears them.
			DontDestroyOnLoad(this);
			DontDestroyOnLoad(gameObject);
			base.Awake ();
		}
		
		private void Start() {
			if(autoInitialize) {
				DeclareAllAutomatically();
			}
		}
		
		public void ClearVariables() { 
			variables.Clear();
		}

        /// <summary>
        /// Find all of the classes in the calling app domain that expose capture their scriptable
        /// members using the CLR ActionExposed and ActionCapture attributes.
        /// </summary>
        public void DeclareAllAutomatically()
		{
			try {
                // The reflective scan over every assembly is only a fallback when the fast path
                // reports it did not handle exposure.
                if (!AOTEmitter.TryFastExpose(DeclareAction, null, autoInitialize)) {
				    VisitAllExposedActionsInAppDomain(DeclareAction, null);
                }
                Initialized = true;
			} catch (Exception e) {
				// Any exception, including a duplicate action name, aborts the scan part-way,
				// leaves Initialized false, and is only logged.
				log.Error("Failed to DeclareAllAutomatically");
				
				log.Error(e.Message);
				log.Error(e.StackTrace);
			}
		}
		
		/// <summary>
		/// Replicates the Action math and boolean functions found in the
		/// PMInline language but with preset icons.  You may override the
		/// declarations after calling this method. Some preset icons used
		/// by the map-editor may also be overriden.
		/// </summary>
		public void DeclareCoreOnly() {
            DeclareActions(typeof(CoreMath), null);
            DeclareActions(typeof(CoreReflection), null);
		}

		public void AddVariable(string name, object variable){
			// The one-argument overloads use the "global" context; other contexts are separate
			// namespaces for the same names.
			AddVariable("global",name,variable);
		}
		
		public void AddVariable (string context, string name, object variable) {
			Dictionary<string,object> vars = null;
			if(!variables.TryGetValue(context, out vars)) {
				vars = new Dictionary<string, object>();
				variables[context]=vars;
			}
			// Assigning an existing name overwrites the previous value without warning.
			vars[name] = variable;
		}

		public object GetVariable (string name) {
			return GetVariable("global", name);
		}
		
		public object GetVariable (string context, string name) {
			Dictionary<string,object> vars;
			object variable;
			if(variables.TryGetValue(context, out vars)) {
				if(vars.TryGetValue(name, out variable)) {
					return variable;
				}
			}
			// A missing context or name returns null, which cannot be told apart from a variable
			// stored as null.
			return null;
		}
		
		public bool ContainsAction(string name) {
			return actions.ContainsKey(name);
		}

		public ActionFactory GetActionFactory(string actionName) {
            if (actions.ContainsKey(actionName))
                return actions[actionName].factory;

            return null;
        }

        public Type GetActionResultType(string actionName) {
            if (actions.ContainsKey(actionName))
                return actions[actionName].resultType;

            return null;
        }

        public Action CreateActionFromJson(Hashtable json) {
            if (json == null) throw new ArgumentNullException("json");
            if (!json.ContainsKey("call")) throw new FormatException("missing required element name: call");

            // Determine if the action type exists, if not, error.
            string actionType = (string)json["call"];
            ActionDef def;
            // The "call" value is the declared action name, which is the class name for Action
            // subclasses and the member name for captured methods and properties.
            if(!actions.TryGetValue(actionType, out def))
                throw new FormatException("unknown or missing action: "+actionType);

            // Create the Action from the ActionFactory
            return def.factory(this, json);
        }

        public Action[] CreateActionsFromJson(ArrayList json) {
            // A null list throws on Count, and any element that is not a Hashtable fails the cast.
            Action[] actions = new Action[json.Count];
            for (int j = 0; j < json.Count; j++) {
                actions[j] = CreateActionFromJson((Hashtable)json[j]);
            }
            return actions;
        }
		
		public void DeclareAction(ActionDef def) {

            if (def.factory == null) {
                throw new ArgumentNullException("def.factory");
            }
            
            if (string.IsNullOrEmpty(def.name)) {
				throw new ArgumentException("action name cannot be null or empty", "def.name");
			}
			
			// Names share one flat namespace, so two exposed classes with a member of the same
			// name collide and throw here.
			if(actions.ContainsKey(def.name)) {
				throw new ArgumentException("Duplicate action declaration "+def.name);
			}
			
			actions.Add(def.name, def);
		}
		
        public void DeclareAction(string name, ActionFactory factory, Type resultType) {
            DeclareAction( new ActionDef() {
                name = name, factory = factory, resultType = resultType 
            });
        }


        /// <summary>
        /// Declare a captured member as an Action based on a CaptureVisitor. The 
        /// created Action's ParameterizedAction is responsible for binding the
        /// member with User Data, either given through the user data parameter of the
        /// ActionReflector represented by this function, or through the case of an
        /// unnamed Action type bounding to the parameterized object.
        /// </summary>
        /// <param name="capture">Attribute holding information about the captured member</param>
        /// <param name="resultType">Resulting value of invoke for the created Action</param>
        /// <param name="method">Reflected information about the member type</param>
        /// <param name="actionType">Named Action type capture information (See note in method)</param>
        /// <param name="userData">User defined data provided to managed factories as well as visitors at this point.</param>
        /// <remarks>
        /// This function creates a stub action factory named after the captured member
        /// used to create ParameterizedActions. When applied a parameterizedAction will
        /// be created and the parameterize method called before performing another selection
        /// on the result of a subtree. in the case of where an Action instance is 
        /// captured there is additional work to bind the Action members to the enclosing
        /// object instance, this is done in the last case.
        /// </remarks>
		private void DeclareAction(ActionCapture capture, Type resultType, MemberInfo actionMember, Type actionType, object userData)
		{
            // Declare a named Action type that will be instantiated through its 
            // FromJSON Method.
			if(actionType != null) {
				// The Action subclass must have a public parameterless constructor for
				// Activator.CreateInstance; each JSON instantiation gets a new instance.
				DeclareAction(actionType.Name, (env, json)=> {
                    Action act = (Action)Activator.CreateInstance(actionType);
                    act.FromJSON(env, json);
                    return act;
                }, resultType);
            // Declare a method as an action type. Type is bound to
            // enclosing class instance before invocation.
            } else if(actionMember is MethodInfo) {
                MethodInfo mi = actionMember as MethodInfo;
                DeclareAction(mi.Name, (env, json)=> {
                    // userData is captured by the closure, so every action built from this factory
                    // binds to the same source object given at declaration.
                    ReflectiveAction act = new ReflectiveAction(userData, mi.DeclaringType, mi);
                    act.FromJSON(env, json);
                    return act;
                }, resultType);
            // Declare a property as an action type. Type is bound to
            // enclosing class instance before invocation.
			} else if(actionMember is PropertyInfo) {
                PropertyInfo pi = actionMember as PropertyInfo;
                DeclareAction(pi.Name, (env, json)=> {
                    ReflectiveAction act = new ReflectiveAction(userData, pi.DeclaringType, pi);
                    act.FromJSON(env, json);
                    return act;
                }, resultType);
			}
		}
		
		public void RemoveAction(string name) {
			actions.Remove(name);
		}

          /// <summary>
        /// Remove a captured member from the lists of Actions
        /// that are capable of being used.
        /// </summary>
        /// <param name="capture">Attribute holding information about the captured member</param>
        /// <param name="resultType">Resulting value of invoke for the created Action</param>
        /// <param name="method">Reflected information about the member type</param>
        /// <param name="actionType">Named Action type capture information</param>
		private void RemoveAction(ActionCapture capture, Type resultType, MemberInfo actionMember, Type actionType, object userData) 
		{
			// Removal mirrors the naming used in DeclareAction, so it removes by class name or
			// member name regardless of which type declared it.
			if(actionType != null) { // declared action
				RemoveAction(actionType.Name);
			} else { // declared inline action (this is the member name)
				RemoveAction(actionMember.Name);
			}
		}
		
		/// <summary>
		/// Using the ActionCapture and ActionExposed attributes placed on
		/// a class for reflecting on the visible Actions provided by that class
		/// this will declare all of those actions to the ActionEnvironment. The
		/// visiting process is described in VisitExposedActions.
		/// </summary>
		/// <param name="type">The type of the class whose ActionExposed attribute describes the visiting strategy</param>
		/// <param name="source">An arbitrary object passed back through the capture visitor's User Data</param>
		/// <exception cref="ArgumentException">
		/// If there are duplicate Action names in the type being visited
		/// </exception>
		public void DeclareActions(Type type, object source) {
			VisitExposedActions(type, DeclareAction, source);
		}
		
		public void RemoveActions(Type type, object source) {
			VisitExposedActions(type, RemoveAction, source);
		}
		
		private static T GetFirstCustomAttribute<T>(ICustomAttributeProvider provider) where T : class {
			if(provider==null) {
				log.Warn("GetFirstCustomAttribute encountered NULL provider. Beware of unexpected behavior!");
				return null;
			}
			T customAttr = null;
			// Inherited attributes are included, so a subclass of an exposed class is exposed too
			// unless it overrides the attribute.
			if(provider.IsDefined(typeof(T), true)) {
				object[] customAttrs = provider.GetCustomAttributes(typeof(T), true);
                if(customAttrs==null) {
                    log.Warn("GetFirstCustomAttribute encountered NULL custom attributes. Beware of unexpected behavior!");
                    return null;
                }
			    if(customAttrs.Length==0) return null;

                try {
				    customAttr = (T)customAttrs[0];
                } catch(Exception e) {
                    log.Warn("GetFirstCustomAttribute encountered object not casting correctly @ customAttrs[0] T = "+typeof(T).Name);
                    log.Error(e.Message);
                    log.Error(e.StackTrace);
                    // Rethrowing with "throw e" resets the exception's stack trace to this point;
                    // the original is only in the log lines above.
                    throw e;
                }
			}
			return customAttr;
		}
		
		public static void VisitAllExposedActionsInAppDomain(ActionReflector visitor, object userData) {
			
			// for every type in the app domain look if it has an
			// attribute. if so, pass it off to VisitReflectedActions
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

			foreach(var assembly in assemblies) {
				try {
					Type[] types = assembly.GetTypes(); //will throw ReflectionTypeLoadException if it can't get all the types

					foreach(var type in types){
						VisitExposedActions(type, visitor, userData);
					}
				}
                catch(ReflectionTypeLoadException re) {
                    // Assemblies that cannot load all their types are skipped entirely, so exposed
                    // classes in them are not declared.
                    log.Warn("Error getting types in assembly (this is probably safe to ignore): "+assembly.FullName+": "+re.Message);
                }
				catch(ArgumentException) {
					throw;
				}
				catch (Exception e) {
					log.Error("Error getting types in assembly: "+assembly.FullName+": "+e.Message);
				}
			}
		}
		
		/// <summary>
		/// A type containing ActionID attributes to annotate
		/// those of its members that should be exposed to the
		/// ActionEnvironment. The ActionExposed attribute
		/// is a class annotation describing the members visiting
		/// policies. For a member on the class to be visible
		/// and exposed to the ActionEnvironment it and the class
		/// must have matching binding flags. The a
		/// visitor will be invoked for the type itself and
		/// each member contained by the type and thus will
		/// still require a populated ActionCapture attribute
		/// describing its use for each the class and its members.
		/// </summary>
		/// <param name="type">A type that is the target of parameterization</param>
		/// <param name="visitor">A delegate that will be called for each member to be exposed</param>
		/// <param name="source">An arbitrary object passed back through the capture visitor's source parameter</param>
		/// <exception cref="ArgumentException">
		/// If there are duplicate Action names in the type being visited
		/// </exception>
		public static void VisitExposedActions(Type type, ActionReflector visitor, object userData)
		{
			// These checks only log; a null type or visitor still proceeds and fails further down.
			if(type==null) { log.Warn("type is null!"); }
			if(visitor==null) { log.Warn("visitor Is null!"); }
			
			ActionExposedAttribute actions = GetFirstCustomAttribute<ActionExposedAttribute>(type);
			if(actions==null) return;
			
			// capture the type itself
			ActionCapture type_capture = null;
			try {
				type_capture = GetFirstCustomAttribute<ActionCapture>(type);
			}
			catch(Exception e) {
				log.Error("GetFirstCustomAttribute Failed! "+e.ToString());
			}
			Type aType = typeof(Action);

			if(type_capture != null) {
				bool isSubClass = false;
				try {
					isSubClass = type.IsSubclassOf( aType );
				}
				catch(Exception e) {
					log.Error("type.IsSubclassOf(typeof(Action)) FAILED!\n"+e.ToString());
					try {
						// IsAssignableFrom is called on type with Action as argument, which tests
						// the reverse relation of IsSubclassOf.
						isSubClass = type.IsAssignableFrom(aType);
					}
					catch(Exception e1) {
						log.Error("type.IsAssignableFrom(typeof(Action))!\n"+e1.ToString());
					}
					try {
						log.Error("type name = "+type.Name);
					} 
					catch(Exception e2) {
						log.Error("tried gathering more info "+e2.ToString());
					}
				}
				// A captured class that is not an Action subclass is not declared as a type,
				// though its members are still visited below.
				if(isSubClass) {
					visitor(type_capture, type_capture.ResultType, null, type, userData);
				}
				
			}
			
			// capture fields and properties that have capture attributes
			bool captureAll = actions.CaptureAll;
			// Shared by every uncaptured member when CaptureAll is set, so visitors must not
			// modify it.
			ActionCapture defaultActionCapture = new ActionCapture { Category = String.Empty };

			// The default flags include Static and DeclaredOnly but not Instance, so by default
			// only static members declared on this class are visited.
			MemberInfo[] members = type.GetMembers(actions.BindingFlags);
			foreach(var member in members) {
				Type visitor_parameterizedValueType = null;
				ActionCapture action_info = GetFirstCustomAttribute<ActionCapture>(member);
				if(action_info == null) {
					if(captureAll) {
						action_info = defaultActionCapture;
					} else {
						continue;
					}
				}
				// action_info will never be NULL below this point
				if(member is PropertyInfo) {
					visitor_parameterizedValueType = (member as PropertyInfo).PropertyType;
				} else if(member is MethodInfo) {
					// A void method yields typeof(void) as its result type.
					visitor_parameterizedValueType = (member as MethodInfo).ReturnType;
				}
				
				visitor(action_info, visitor_parameterizedValueType, member, null, userData);
			}
		}
	}
}
