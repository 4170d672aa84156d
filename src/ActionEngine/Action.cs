/*
 * Base class for all Actions.
 * 
 * NOTE:  An Action should not hold any instance state.  It
 *  should always represent x = f(y) where x is the resulting Object and y
 *  is the set of parameters needed to perform the action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZENVORIA.Logging;

namespace ActionEngine {

    [Serializable]
	public abstract class Action {

		[NonSerialized]
        protected static ILog log = Logger.GetLogger("Action");
		
		protected Action[] children   = null;
		protected string name         = null;

        /// Key/value pairs describing the failure conditions for this Action.
        public ConditionalDescription conditionalDescription;

        protected string shortDescription = string.Empty;

        // HACK: So there's no string garbage
        private List<string> concat;

        public Action() {
			name = "UNNAMED ACTION";
		}

		public Action(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Name of the action (may or may not be the type)
        /// </summary>
        public string Name {
            get {
                return name;
            }
            set {
                name = value;
            }
        }

        /// <summary>
        /// Optional string describing this action. If empty/zero characters nothing is
        /// displayed as floaty text. ActionInvocationEvents are required to handle the display of
        /// single-line or multi-line floaties
        /// </summary>
        public string Floatie { get; set; }

        /// <summary>
        /// Summary string of this node (maybe empty)
        /// </summary>
        public string ShortDescription {
            get {
                if (conditionalDescription != null && !string.IsNullOrEmpty(conditionalDescription.Description))
                    return conditionalDescription.Description;

                return shortDescription;
            }

            set {
                this.shortDescription = value;
            }
        }

        /// <summary>
        /// Summary strings of all nodes branches
        /// </summary>
        /// <param name="useFallback">Sets whether or not to use the node Name as a fallback value if ShortDescription is empty.  Please be aware that
        /// by doing this, duplicates may appear.  Filter what you wish.</param>
        /// <returns></returns>
        public string[] AllShortDescriptions(bool useFallback = false) {
            if(concat == null) {
                concat = new List<string>();
            } else {
                concat.Clear();
            }
            
            // Description falls back to Name only when ShortDescription is empty; a node with a
            // description never adds its Name, even with useFallback set.
            if (!string.IsNullOrEmpty(ShortDescription)) {
                concat.Add(ShortDescription);
            } else if (useFallback) {
                concat.Add(Name);
            }
            // ChildCount treats null children as zero, so an action with no children
            // yields only its own entry.
            for (int i = 0; i < ChildCount; i++) {
                var child = children[i];
                if (!string.IsNullOrEmpty(child.ShortDescription)) {
                    // Only the children are de-duplicated; the node's own entry is added
                    // unconditionally first, and grandchildren are never visited.
                    if(!concat.Contains(child.ShortDescription)) {
                        concat.Add(child.ShortDescription);
                    }
                } else if (useFallback && !concat.Contains(child.Name)) {
                    concat.Add(child.Name);
                }
            }

            // The list is reused across calls to avoid allocation, but the returned array is a
            // fresh copy, so callers may keep it.
            return concat.ToArray();
        }

        /// <summary>
        /// Populate this Action from some JSON.
        /// </summary>
        /// <param name="environment"></param>
        /// <param name="json"></param>
        public void ConditionalDescriptionFromJSON(ActionEnvironment environment, Hashtable json) {
            if (json == null)
                return;

            // A missing key leaves any existing conditionalDescription in place rather than
            // clearing it.
            if (json.ContainsKey("conditionalDescription")) {
                conditionalDescription = new ConditionalDescription();
                conditionalDescription.FromJSON(environment, (Hashtable)json["conditionalDescription"]);
            }
        }

        /// <summary>
        /// Set a new conditional description.  Can be null.
        /// </summary>
        /// <param name="conditionalDescription"></param>
        public void SetConditionalDescription(ConditionalDescription conditionalDescription) {
            this.conditionalDescription = conditionalDescription;
        }

        /// <summary>
        /// Returns the expected return type for invoking this action.  Use
        /// typeof(void) if no return value is expected.
        /// </summary>
        public abstract Type ResultType { get; }

		/// <summary>
		/// Start invoking this Action.  This should call
		/// ActionInvocation.Return() immediately or will cancel an invocation
		/// that is chained with other actions.
		/// </summary>
		/// <param name="ai"></param>
		public abstract void Start(ActionInvocation invocation);

        /// <summary>
        /// The result of a child Action invocation returned its results.  This
        /// will be called before the original Action has returned its result.
        /// </summary>
        /// <param name="ai"></param>
        public virtual void Continue(ActionInvocation invocation, object result) {
		}

        /// <summary>
        /// Resume invocation of this action. Unlike Continue, special meaning
        /// is not attached to the origin of the resumption.
        /// </summary>
        /// <param name="invocation"></param>
        public virtual void Resume(ActionInvocation invocation) {
		}
		
		/// <summary>
		/// Populate this Action from some JSON.
		/// </summary>
		/// <param name="environment"></param>
		/// <param name="json"></param>
		public virtual void FromJSON(ActionEnvironment environment, Hashtable json) {
		}
		
		/* child Action management */
		public int ChildCount {
			get {
				return (children == null ? 0 : children.Length);
			}
		}
		
		public void SetChildren(Action[] children) {
			this.children = children;
		}
		
		public virtual void AddChild(Action action) {
			int orgLen = (children == null ? 0 : children.Length);
			// Array.Resize allocates a new array each call, so adding n children one at a time
			// copies O(n²) elements; prefer AddChildren for batches.
			Array.Resize(ref children, orgLen + 1);
			children[children.Length-1] = action;
		}

        public virtual void AddChildren(Action[] actions) {
            int orgLen = (children == null ? 0 : children.Length);
            // A null actions argument throws here before children is touched.
            Array.Resize(ref children, orgLen + actions.Length);

            for(int i = orgLen; i < children.Length; i++) {
                children[i] = actions[i - orgLen];
            }
        }

        public void RemoveChild(Action action) {
			int idx = IndexOf(action);
			if(idx >= 0) {
				// The new array is sized for exactly one removal, so if the same instance appears
				// twice in children the copy loop overruns it and throws.
				Action[] newChildren = new Action[children.Length-1];
				int stop = children.Length;
				int k=0;
				for(int i=0; i<stop; i++) {
					Action child = children[i];
					if(!ReferenceEquals(child, action)) {
						newChildren[k++] = children[i];
					}
				}
				children = newChildren;
			}
		}

        public void RemoveChildren(Action[] actions) {
            foreach(Action action in actions) {
                RemoveChild(action);
            }
        }
		
		public void RemoveAllChildren() {
			children = null;
		}

		public Action GetChild(int idx) {
			if(children == null)
				throw new IndexOutOfRangeException("child index out of range: "+idx);
			// Indexes past the end throw IndexOutOfRangeException from the array itself.
			return children[idx];
		}
		
		public Action GetChild(string name) {
			int idx = IndexOf(name);
			return (idx >= 0 ? children[idx] : null);
		}
		
		public int IndexOf(Action action) {
			if(children == null || action == null)
				return -1;
			
			int stop = children.Length;
			for(int i=0; i<stop; i++) {
				Action child = children[i];
				if(ReferenceEquals(child, action)) {
					return i;
				}
			}
			return -1;
		}
		
		public int IndexOf(string name) {
			if(children == null || string.IsNullOrEmpty(name))
				return -1;
			
			int stop = children.Length;
			for(int i=0; i<stop; i++) {
				Action child = children[i];
				// Matching is exact and case-sensitive, and the first child with the name wins.
				if(name.Equals(child.Name)) {
					return i;
				}
			}
			return -1;
		}
		
		public Action FindChildRecursive(Action action) {
			if(action == null) {
				return null;
			}
			
			// pre-order
			if(ReferenceEquals(action, this)) {
				return action;
			}
			
			if(children != null) {
				int stop = children.Length;
				for(int i=0; i<stop; i++) {
					// Depth-first, so a match deep in an earlier child is returned before a direct
					// match in a later child.
					Action found = children[i].FindChildRecursive(action);
					if(found != null) {
						return found;
					}
				}
			}
			
			return null;
		}
		
		public Action FindChildRecursive(string name) {
			if(string.IsNullOrEmpty(name)) {
				return null;
			}
			
			// pre-order, faster to make test here before recursing
			// into children
			if(name.Equals(Name)) {
				return this;
			}
			
			if(children != null) {
				int stop = children.Length;
				for(int i=0; i<stop; i++) {
					Action found = children[i].FindChildRecursive(name);
					if(found != null) {
						return found;
					}
				}
			}
			
			return null;
		}
	}
}
