/*
 * Wraps one reflected method or property as an executable Action node whose children compute the
 * call's arguments. Start invokes the first child, and each Continue stores a result and invokes
 * the next child. Once all children have returned, Call invokes the member through AOTEmitter and
 * hands the result back to the ActionInvocation. FromJSON builds those children from a "params"
 * table matched to parameter names. The serialization pair saves the names of the type and member
 * and resolves them again on load.
 */
namespace ActionEngine {
	using System;
	using System.Collections;
	using System.Reflection;
	using System.Runtime.Serialization;

	[Serializable]
	public class ReflectiveAction : Action, ISerializable
	{
		public ReflectiveAction()
		{
		}

		/// <summary>
		/// The instance is passed unchanged as the target of each call. With a null method the
		/// action stays empty and IsValid reports false.
		/// </summary>
		public ReflectiveAction(object instance, Type sourceType, MethodInfo method)
		{
			if (method == null)
			{
				Action.log.Error("Action created with NULL method info");
				return;
			}
			this.sourceType = sourceType;
			this.instance = instance;
			this.method = method;
			this.resultType = method.ReturnType;
			this.name = method.Name;
			// Parameter infos are kept only for methods; they drive default filling in Call and
			// child building in FromJSON.
			invokeParamInfos = method.GetParameters();
		}

		public ReflectiveAction(object instance, Type sourceType, PropertyInfo property)
		{
			if (property == null)
			{
				Action.log.Error("Action created with NULL property info");
				return;
			}
			this.sourceType = sourceType;
			this.instance = instance;
			this.property = property;
			this.resultType = property.PropertyType;
			this.name = property.Name;
		}

		/// <summary>
		/// Reads back the keys that GetObjectData writes. Each optional value is read only when its
		/// flag or count says it was stored, because reading a missing key from SerializationInfo
		/// throws.
		/// </summary>
		public ReflectiveAction(SerializationInfo info, StreamingContext context)
		{
			name = info.GetString("name");
			int childCount = info.GetInt32("childCount");
			if (childCount > 0)
			{
				children = (Action[])info.GetValue("children", typeof(Action[]));
			}
			
			bool hasFloatie = info.GetBoolean("hasFloatie");
			if (hasFloatie) { Floatie = info.GetString("floatie"); }
			
			hasFloatie = info.GetBoolean("hasShortDescription");
			if (hasFloatie) { shortDescription = info.GetString("shortDescription"); }
			
			hasFloatie = info.GetBoolean("hasConditionalDescription");
			if (hasFloatie) { conditionalDescription = (ConditionalDescription)info.GetValue("conditionalDescription", typeof(ConditionalDescription)); }
			
			// the type goes by name: the runtime does not save a Type itself; as for the save's
			// own objects, only a type that a save may hold is looked up
			string sourceTypeName = info.GetString("sourceType");
			sourceType = sourceTypeName == null ? null : Type.GetType(sourceTypeName);
			if (sourceType != null && !VersionDeserializationBinder.IsSavedType(sourceType))
			{
				throw new SerializationException("A save holds no actions on " + sourceTypeName);
			}
			bool hasInstance = info.GetBoolean("hasInstance");
			if (hasInstance)
			{
				instance = info.GetValue("instance", typeof(object));
			}
			
			string memberName = info.GetString("methodName");
			if (memberName != this.UNAVAILABLE_NAME)
			{
				// Parameter types from AOTEmitter select one overload by name. Without them, the
				// lookup goes by name alone.
				Type[] types = AOTEmitter.TryFastMethodParameterTypessGet(memberName);

				if (types != null && types.Length > 0)
				{
					method = Utilities.GetMethodComprehensive(memberName, sourceType, types);
				}
				else
				{
					method = Utilities.GetMethodComprehensive(memberName, sourceType, null);
				}
				// Once a method name was saved, the method must resolve or loading fails; the
				// property branch below follows the same rule.
				if (method == null)
				{
					throw new NullReferenceException(string.Format("Reflective Action could not load MethodInfo for {0} from Type {1}", memberName, sourceType.Name));
				}
				invokeParamInfos = ((System.Reflection.MethodBase)method).GetParameters();
				resultType = method.ReturnType;
				this.name = memberName;
			}
			
			memberName = info.GetString("propertyName");
			if (memberName != this.UNAVAILABLE_NAME)
			{
				property = Utilities.GetPropertyComprehensive(memberName, SourceType);
				if (this.property == null)
				{
					throw new NullReferenceException(string.Format("Reflective Action could not load PropertyInfo for {0} from Type {1}", memberName, sourceType.Name));
				}
				resultType = this.property.PropertyType;
				this.name = memberName;
			}
		}

		public Type SourceType
		{
			get
			{
				return sourceType;
			}
		}

		public bool IsProperty
		{
			get
			{
				return property != null;
			}
		}

		public bool IsMethod
		{
			get
			{
				return method != null;
			}
		}

		/// <summary>
		/// Valid means exactly one of method and property is set; having both or neither logs an
		/// error and returns false.
		/// </summary>
		public bool IsValid
		{
			get
			{
				if (method != null && property != null)
				{
					Action.log.Error("An operation must be either a property or a method, not both");
					return false;
				}
				if (method == null && property == null)
				{
					Action.log.Error("An operation must have either a property or a method");
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Stores names rather than reflection objects: the type as its assembly-qualified name and
		/// the members by name, with UNAVAILABLE_NAME marking an absent member. The constructor
		/// above can then look them up again.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("name", name);
			int childCount = ChildCount;
			info.AddValue("childCount", childCount);
			if (childCount > 0)
			{
				info.AddValue("children", children, typeof(Action[]));
			}
			
			bool hasFloatie = !string.IsNullOrEmpty(Floatie);
			info.AddValue("hasFloatie", hasFloatie);
			if (hasFloatie)
			{
				info.AddValue("floatie", Floatie);
			}
			
			hasFloatie = !string.IsNullOrEmpty(shortDescription);
			info.AddValue("hasShortDescription", hasFloatie);
			if (hasFloatie)
			{
				info.AddValue("shortDescription", shortDescription);
			}
			
			hasFloatie = (conditionalDescription != null);
			info.AddValue("hasConditionalDescription", hasFloatie);
			if (hasFloatie)
			{
				info.AddValue("conditionalDescription", conditionalDescription, typeof(ConditionalDescription));
			}
			
			info.AddValue("sourceType", sourceType == null ? null : sourceType.AssemblyQualifiedName);
			bool hasInstance = !(instance == null);
			info.AddValue("hasInstance", hasInstance);
			if (hasInstance)
			{
				// The instance is handed to the formatter as part of the object graph, so its type
				// must itself be serializable.
				info.AddValue("instance", instance);
			}
			
			info.AddValue("methodName", method == null ? this.UNAVAILABLE_NAME : method.Name);
			info.AddValue("propertyName", property == null ? this.UNAVAILABLE_NAME : property.Name);
		}

		public override Type ResultType
		{
			get
			{
                return resultType;
			}
		}

		/// <summary>
		/// Get and Set reach only the property on the stored instance; for a method action they log
		/// an error and do nothing.
		/// </summary>
		public object Get()
		{
			if (property == null)
			{
				Action.log.Error("An Operation (" + name + ") that is not a property does not support Get");
				return null;
			}
			return AOTEmitter.TryFastInvokePropertyGet(property, instance, null);
		}

		public void Set(object value)
		{
			if (property == null)
			{
				Action.log.Error("An Operation (" + name + ") that is not a property does not support Set");
				return;
			}
			AOTEmitter.TryFastInvokePropertySet(property, instance, value, null);
		}

		public int InvokeParamCount
		{
			get
			{
				if (invokeParamInfos == null)
				{
					return 0;
				}
				return invokeParamInfos.Length;
			}
		}

		/// <summary>
		/// With no children, the member is called at once with null inputs. Otherwise the first
		/// child runs and its result comes back through Continue.
		/// </summary>
		public override void Start(ActionInvocation ai)
		{
			int childCount = ChildCount;
			if (childCount > 0)
			{
				paramValues = new object[childCount];
				currentChild = 0;
				ai.Invoke(children[currentChild]);
				return;
			}
			ai.Return(Call(ai, null));
		}

		public override void Continue(ActionInvocation ai, object result)
		{
			// Results are stored in child order. With two children, Start invokes children[0];
			// Continue stores slot 0, moves to 1 and invokes children[1]. The next Continue stores
			// slot 1, reaches 2 and calls the member. This state lives on the instance, so one
			// node expects one evaluation at a time.
			paramValues[currentChild++] = result;
			if (currentChild >= ChildCount)
			{
				object result2 = Call(ai, paramValues);
				paramValues = null;
				ai.Return(result2);
				return;
			}
			ai.Invoke(children[currentChild]);
		}

		private object Call(ActionInvocation invocation, object[] inputs)
		{
			if (invocation.IsTraceEnabled)
			{
				invocation.Trace("ReflectiveAction: " + this.name + "(" + Utilities.Join(", ", inputs) + ")");
			}
			// A property action ignores its inputs and returns the property value. Exceptions from
			// it are logged and become null, whereas method failures are rethrown.
			if (method == null)
			{
				if (property != null)
				{
					try
					{
						return Get();
					}
					catch (Exception ex)
					{
						Action.log.Error("ReflectiveAction (" + name + ") " + ex.Message + "\n" + ex.StackTrace);
						return null;
					}
				}
				Action.log.Error("ReflectiveAction (" + name + ") does not have a method set, and cannot use Evaluate()");
				return null;
			}

			object result;
			try
			{

				// If some inputs, but not enough, fill in with default values if available
				if (inputs != null && invokeParamInfos != null && inputs.Length < invokeParamInfos.Length)
				{
					// Example: a method with three parameters and one input checks parameters 1
					// and 2 for a non-null default, throwing TargetParameterCountException if
					// either has none. It then copies the input into a three-slot array and fills
					// slots 1 and 2. Null inputs skip all of this.
					int defaults = 0;
					object pDefault = null;
					// This loop checks the same range as the fill loop below.
					for (int i = inputs.Length; i < invokeParamInfos.Length; i++)
					{
						pDefault = AOTEmitter.TryFastDefaultValueGet(method.Name, invokeParamInfos[i].Name);
						
						if (pDefault == null)
						{
							throw new TargetParameterCountException();
						}
						defaults++;
					}

					object[] newInputs = new object[invokeParamInfos.Length];
					System.Array.Copy(inputs, newInputs, inputs.Length);
					for (int i = inputs.Length; i < invokeParamInfos.Length; i++)
					{
						newInputs[i] = AOTEmitter.TryFastDefaultValueGet(method.Name, invokeParamInfos[i].Name);
					}
					inputs = newInputs;
				}

				result = AOTEmitter.TryFastInvokeMethod(method, instance, inputs);
			}
			catch (Exception e)
			{
				// Any failure, including the parameter-count exception above, is rethrown as a
				// plain Exception. Its message holds the original exception text plus each
				// received type set against the expected parameter type.
				string message = name + " " + e.ToString();
				if (inputs == null)
				{
					message += "\n NULL inputs. Expected";
					if (invokeParamInfos != null)
					{
						for (int i = 0; i < invokeParamInfos.Length; ++i)
						{
							message += "\n" + invokeParamInfos[i].ParameterType.ToString();
						}
					}
					else
					{
						message += " (ParamINFO is NULL!)";
					}
				}
				else
				{
					for (int i = 0; i < inputs.Length; ++i)
					{
						string expected = inputs[i] == null ? "NULL" : inputs[i].GetType().ToString();

						message += "\n Got:" + expected + ". Expected:" + invokeParamInfos[i].ParameterType.ToString();
					}
				}

				throw new Exception(message);
			}
			return result;
		}

		public int InputCount()
		{
			if (method == null)
			{
				return 0;
			}
			return method.GetParameters().Length;
		}

		public ParameterInfo[] GetParamInfo()
		{
			return invokeParamInfos;
		}

		/// <summary>
		/// Throws unless "call" names this action. A property action, or a call without "params",
		/// keeps no children.
		/// </summary>
		public override void FromJSON(ActionEnvironment environment, Hashtable json)
		{
			if (json == null)
			{
				throw new ArgumentNullException("json");
			}
			if (!json.ContainsKey("call"))
			{
				throw new FormatException("missing required element name: call");
			}
			string actionType = (string)json["call"];
			if (!Name.Equals(actionType))
			{
				throw new FormatException(string.Format("malformed call, was the action declared properly? (expecting {0}, got {1})", Name, actionType));
			}
			if (!IsMethod || !json.ContainsKey("params"))
			{
				return;
			}
			Hashtable hashtable = (Hashtable)json["params"];
			int paramCount = hashtable.Count;
			// Defaults are added only for primitive parameters missing from the table, and the
			// passed-in table is changed in place. Example: Foo(int a, int b) with b defaulting to
			// 5 and params {a: 1} gains b = 5 and reaches a count of 2. Any remaining shortfall or
			// surplus throws FormatException.
			if (paramCount != invokeParamInfos.Length)
			{
				UnityEngine.Debug.Log(string.Format("Attempting to add defaults from {0}, with {1} parameters", name, invokeParamInfos.Length));
				
				ParameterInfo[] paramInfos = invokeParamInfos;
				for (int i = 0; i < paramInfos.Length; i++)
				{
					ParameterInfo parameterInfo = paramInfos[i];
					object param_default = AOTEmitter.TryFastDefaultValueGet(actionType, parameterInfo.Name);
					if (parameterInfo.ParameterType.IsPrimitive && param_default != null && !hashtable.ContainsKey(parameterInfo.Name))
					{
						Action.log.Info(actionType + " adding default for " + parameterInfo.Name + " " + param_default.ToString());
						hashtable.Add(parameterInfo.Name, param_default);
						paramCount++;
					}
				}
				if (paramCount != invokeParamInfos.Length)
				{
					throw new FormatException(name + " parameter count mismatch. Expected " + invokeParamInfos.Length + ", recieved " + paramCount);
				}
			}
			// Children are built in parameter order and each is looked up by parameter name, so a
			// table with the right count but a wrong name throws.
			children = new Action[paramCount];
			for (int i = 0; i < paramCount; i++)
			{
				ParameterInfo parameterInfo2 = invokeParamInfos[i];
				if (!hashtable.ContainsKey(parameterInfo2.Name))
				{
					throw new FormatException(name + " has no parameter named " + parameterInfo2.Name);
				}
				object obj = hashtable[parameterInfo2.Name];
				Type type = obj.GetType();
				// The conversion is chosen by the type of the JSON value. An exact match is
				// wrapped as is, a string becomes an enum member and a double becomes the
				// primitive. A list becomes an array value, a table becomes a nested action, and
				// any value is accepted for an object parameter.
				if (type == parameterInfo2.ParameterType)
				{
					children[i] = CreateTypedValueAction(obj, parameterInfo2.ParameterType);
				}
				else if (parameterInfo2.ParameterType.IsEnum && type == typeof(string))
				{
					obj = Enum.Parse(parameterInfo2.ParameterType, (string)obj);
					if (obj == null)
					{
						throw new FormatException("Could not parse enum " + parameterInfo2.ParameterType.Name + " value " + (string)obj);
					}
					children[i] = CreateTypedValueAction(obj, parameterInfo2.ParameterType);
				}
				else if (parameterInfo2.ParameterType.IsPrimitive && type == typeof(double))
				{
					// An int parameter floors the double, so 2.7 gives 2 and -2.3 gives -3. Other
					// primitives go through Convert.ChangeType, which rounds to the nearest even
					// value for integral types, so 2.5 gives 2 for a long.
					if (parameterInfo2.ParameterType == typeof(int))
					{
						children[i] = new IntValue((int)Math.Floor((double)obj));
					}
					else
					{
						children[i] = CreateTypedValueAction(Convert.ChangeType(obj, parameterInfo2.ParameterType), parameterInfo2.ParameterType);
					}
				}
				else if (type == typeof(ArrayList))
				{
					ArrayList arrayList = (ArrayList)obj;
					// An empty array or an unknown element type leaves that child null.
					if (arrayList.Count == 0)
					{
						Action.log.Warn("Empty Arraylist recieved for " + name + "." + parameterInfo2.Name);
					}
					else
					{
						// The first element alone decides. Elements of the parameter's element
						// type are wrapped as they are, and tables are each built into an action
						// by the environment. Anything else is logged and the child is left null.
						Type type2 = arrayList[0].GetType();
						Type elementType = parameterInfo2.ParameterType.GetElementType();
						if (type2 == elementType)
						{
							children[i] = new ObjectArrayValue(arrayList.ToArray());
						}
						else if (type2 == typeof(Hashtable))
						{
							Action[] elementActions = new Action[arrayList.Count];
							int j = 0;
							foreach (Hashtable action in arrayList)
							{
								elementActions[j++] = environment.CreateActionFromJson(action);
							}
							children[i] = new ObjectArrayValue(elementActions);
						}
						else
						{
							Action.log.Warn(string.Concat(new object[]
							{
								"Arraylist with unknown type ",
								type2,
								" for ",
								name,
								".",
								parameterInfo2.Name
							}));
						}
					}
				}
				else if (type == typeof(Hashtable))
				{
					children[i] = environment.CreateActionFromJson((Hashtable)obj);
				} else if (parameterInfo2.ParameterType == typeof(object)) {
					children[i] = new ObjectValue(obj);
				}
				else
				{
					throw new FormatException(type.Name + " is invalid type for " + name + "[" + parameterInfo2.Name + "] (expecting " + parameterInfo2.ParameterType.Name + ")");
				}
			}
		}

		private bool IsTypeNullable(Type t)
		{
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>);
		}

		/// <summary>
		/// valueType is not used; every value is wrapped in an ObjectValue.
		/// </summary>
		private Action CreateTypedValueAction(object input, Type valueType)
		{
			return new ObjectValue(input);
		}

		private Type sourceType;

		public object instance;

		public MethodInfo method;

		public PropertyInfo property;

		private Type resultType;

		private ParameterInfo[] invokeParamInfos;

		/// <summary>
		/// currentChild and paramValues carry argument collection between Start and Continue and
		/// are not serialized.
		/// </summary>
		private int currentChild;

		private object[] paramValues;

		/// <summary>
		/// Written in place of an absent method or property name, and checked against when loading.
		/// </summary>
		private readonly string UNAVAILABLE_NAME = "N/A";

		private static Type voidType = typeof(void);
	}
}
