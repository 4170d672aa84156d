using System;

namespace ActionEngine {
	/// <summary>
	/// Wraps a constant int value. Replaces a read of a variable when used in
	/// the Godel Language front-end.
	/// </summary>
	[Serializable]
	public class IntValue : Action {
		private int value;

		public IntValue(int value) {
			this.value = value;
			// The name records the value at construction; setting Current later does not rename
			// it.
			name = "Int:"+value;
		}
		
		public int Current {
			get {
				return value;
			}
			set {
				this.value = value;
			}
		}
		public override Type ResultType {
			get {
				return typeof(int);
			}
		}
		public override void Start (ActionInvocation ai) {
			ai.Return(this.value);
		}
	}
	
	/// <summary>
	/// Wraps a constant object value. Replaces a read of a variable when used in
	/// the PlotMachine language front-end. Also see ObjectArray.
	/// </summary>
	[Serializable]
	public class ObjectValue : Action {
		private Object value;
		private Type type;
		
		public ObjectValue(Object value) {
			this.value = value;
			// A null value throws here, so ObjectValue can never wrap null.
			type = value.GetType();
			name = "Object<"+type.Name+">:"+value;
		}
		
		public Object Current {
			get {
				return this.value;
			}
			set {
				this.value = value;
			}
		}
		public override Type ResultType {
			get {
				return type;
			}
		}
		public override void Start (ActionInvocation ai) {
			ai.Return(this.value);
		}
	}

    /// <summary>
    /// Does the same thing as ObjectValue, but allows assignment of the value
    /// and determines the type after current is set rather than always being set
    /// to Object[].  This is incase your actions expect element types.
    /// </summary>
    [Serializable]
    public class ObjectArrayValue : Action {
        Object[] value;
        Type type;

        /// <summary>
        /// Create a ObjectArrayValue using an existing array.
        /// </summary>
        /// <param name="value"></param>
        public ObjectArrayValue(Object[] value) {
            this.value = value;
            SetType();
        }

        /// <summary>
        /// Set the internal value types based on the rank-1 array passed.
        /// 
        /// </summary>
        private void SetType() {
            // An empty array leaves type null and the name unchanged; the next Current assignment
            // retries SetType.
            if(value.Length>0) {
                type = value[0].GetType();
                name = "Object<"+type.Name+">:"+value;
            }
        }

        public Object[] Current {
			get {
				return value;
			}
			set {
				this.value = value;
                // The element type is fixed by the first non-empty array seen; later assignments
                // with other element types keep the old type and name.
                if (type == null) {
                    SetType();
                }
			}
		}

        /// <summary>
        /// The result type is always Object[]
        /// </summary>
		public override Type ResultType {
			get {
				return typeof(Object[]);
			}
		}

        /// <summary>
        /// Return the array
        /// </summary>
        /// <param name="ai"></param>
		public override void Start (ActionInvocation ai) {
			ai.Return(this.value);
		}
    }

	/// <summary>
	/// Simply evaluates each child node in order.
	/// </summary>
	[Serializable]	
	public class CompositeAction : Action {
		/// <summary>
		/// currentChild is never reset, so a CompositeAction runs its children only once per
		/// instance; a second invocation returns true at once.
		/// </summary>
		private int currentChild;
		public CompositeAction(string name) {
			this.name = name;
		}
		public override Type ResultType {
			get {
				return typeof(void);
			}
		}
		
		public override void Start (ActionInvocation invocation) {
			ProcessNextChild(invocation);				
		}
		
		public override void Continue (ActionInvocation invocation, object result) {
			ProcessNextChild(invocation);
		}
		
		private void ProcessNextChild(ActionInvocation invocation) {
			// Each child's Return calls back into Continue, which advances to the next child; with
			// three children that is Start, then Continue twice to invoke, then a third Continue
			// that returns true.
			if(currentChild < children.Length) {
				invocation.Invoke(children[currentChild++]);
			} else {
				invocation.Return(true);
			}
		}
	}
}
