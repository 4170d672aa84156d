using System;
using System.Collections;

using ActionEngine;

namespace GolemArcana
{
	// This is the equivalent of a "sentence" in code generation.
	// It's used to group chains of Actions (conditions, then events) into units.
	[Serializable]
	public class Outcome : ActionEngine.Action
	{
		public UIRep uiRep;
		protected int conditionCount = 0;
		protected int currentChild = 0;

		/// <summary>
		/// Leaves uiRep null, so Name throws until FromJSON sets uiRep or name.
		/// </summary>
		public Outcome()
		{
		}

		public Outcome(string name)
		{
			this.uiRep = new UIRep(name, string.Empty, string.Empty, string.Empty, null);
			this.name = name;
		}

		public Outcome(ActionEngine.Action action)
		{
			this.uiRep = new UIRep(action.Name + " container", string.Empty, string.Empty, string.Empty, null);
			AddChild(action);
		}

		public string Name
		{
			get
			{
				return uiRep.name;
			}
		}

		public int CurrentChild
		{
			get
			{
				return this.currentChild;
			}
		}

		public bool HasConditionals
		{
			get
			{
				return this.conditionCount > 0;
			}
		}

		public bool RunConditionalsOnly
		{
			get;
			set;
		}

		public override void FromJSON(ActionEnvironment environment, Hashtable json)
		{
			if (json == null)
			{
				log.Error("Cannot create Outcome from NULL JSON");
				return;
			}

			// A JSON entry with neither uiRep nor name keeps the existing uiRep, which may be
			// null.
			this.ConditionalDescriptionFromJSON(environment, json);

			if (json.ContainsKey("uiRep"))
			{
				this.uiRep = JSONInterpreter_Structs.InterpretUIRep((Hashtable)json["uiRep"]);
				this.name = this.uiRep.name;
			}
			else if (json.ContainsKey("name"))
			{
				this.uiRep = new UIRep((string)json["name"], string.Empty, string.Empty, string.Empty, null);
				this.name = this.uiRep.name;
			}

			// Clears any children added earlier, for example by the Action constructor.
			// conditionCount is read right after the conditions are added, so it counts only the
			// conditions, before any events are appended.
			children = new ActionEngine.Action[0];
			if (json.ContainsKey("conditions"))
			{
				AddChildren(environment.CreateActionsFromJson((ArrayList)json["conditions"]));
				this.conditionCount = ChildCount;
			}
			if (json.ContainsKey("events"))
			{
				ActionEngine.Action[] actions = environment.CreateActionsFromJson((ArrayList)json["events"]);
				AddChildren(actions);
			}
			if (json.ContainsKey("floatie"))
			{
				Floatie = (string)json["floatie"];
				SetChildrenFloatie(this, Floatie);
			}
			if (json.ContainsKey("shortDescription"))
			{
				ShortDescription = (string)json["shortDescription"];
				SetChildrenShortDescription(this, ShortDescription);
			}
			RunConditionalsOnly = false;
		}

		private void SetChildrenFloatie(ActionEngine.Action action, string floatie)
		{
			action.Floatie = floatie;
			for (int i = 0; i < action.ChildCount; i++)
			{
				this.SetChildrenFloatie(action.GetChild(i), floatie);
			}
		}
		/// <summary>
		/// An empty description is never pushed down, and a child's own non-empty description is
		/// kept.
		/// </summary>
		private void SetChildrenShortDescription(ActionEngine.Action action, string shortDescription)
		{
			if (string.IsNullOrEmpty(shortDescription))
			{
				return;
			}
			if (string.IsNullOrEmpty(action.ShortDescription))
			{
				action.ShortDescription = shortDescription;
			}
			for (int i = 0; i < action.ChildCount; i++)
			{
				this.SetChildrenShortDescription(action.GetChild(i), shortDescription);
			}
		}

		public void LogEvents()
		{
			log.Info("Logging events for " + name);
			if (children == null || children.Length == 0)
			{
				log.Info("No Children");
				return;
			}

			foreach (ActionEngine.Action action in children)
			{
				log.Info(action.Name);
			}
		}

		public override Type ResultType
		{
			get
			{
				return typeof(void);
			}
		}

		/// <summary>
		/// This called to convert an output to a bool: raw bool unbox, or false if the object is null.
		/// Otherwise, a warning is logged, and we return false.
		/// </summary>
		/// <param name="val">The object to convert</param>
		public static bool ToBool(System.Object val)
		{
			if (val is bool)
			{
				return (bool)val;
			}
			if (val == null) // NULL return is okay to ignore.
			{
				return false;
			}

			log.Warn(string.Format("Treating {0} type as false (this is a logic error in the action script)",
					val == null ? "null" : val.GetType().ToString()));
			return false;
		}

		/// <summary>
		/// An Outcome with no children returns false, the same result as a failed condition.
		/// </summary>
		public override void Start(ActionInvocation ai)
		{
			if (ChildCount > 0)
			{
				this.currentChild = 0;
				ai.Invoke(this.children[this.currentChild]);
			}
			else
			{
				ai.Return(false);
			}
		}

		/// <summary>
		/// Conditions are evaluated as a short-circuit AND chain. Event results are ignored. With
		/// RunConditionalsOnly set, the method returns true once all conditions pass, even if there
		/// are no conditions, and no events run. For example, with 2 conditions and 3 events,
		/// results 0 and 1 are tested, and children 2 to 4 run only when RunConditionalsOnly is
		/// false.
		/// </summary>
		public override void Continue(ActionInvocation ai, System.Object result)
		{
			// Early return if we have failed a condition, since we are an && chain
			if (this.currentChild < this.conditionCount && !ToBool(result))
			{
				if (ai.IsTraceEnabled)
				{
					ai.Trace(string.Format("Not evaluating Outcome {0} Event(s) because condition {1} failed for: ", Name, children[currentChild].Name));
				}
				ai.Return(false);
			}
			// If we completed the whole condition evaluation without a failure, return early if we are testing conditionals
			else if (++this.currentChild >= this.conditionCount && this.RunConditionalsOnly)
			{
				if (ai.IsTraceEnabled)
				{
					ai.Trace("Outcome Conditionals Check Succeeded: " + Name);
				}
				ai.Return(true);
			}
			else if (this.currentChild < ChildCount)
			{
				ai.Invoke(this.children[this.currentChild]);
			}
			else
			{
				if (ai.IsTraceEnabled)
				{
					ai.Trace("Outcome Evaluation Succeeded: " + Name);
				}
				ai.Return(true);
			}
		}
	}
}
