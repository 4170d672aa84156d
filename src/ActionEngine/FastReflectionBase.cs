using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace ActionEngine
{
	/// <summary>
	/// Base of the generated FastReflection class. The generated constructor registers one
	/// PsuedoReflector per member with AddGetReflector, AddSetReflector and AddCallReflector.
	/// Constructing it installs the AOTEmitter hooks, so ReflectiveAction and CoreReflection reach
	/// registered members through their reflectors and every other member through plain
	/// reflection. The captures that ActionEnvironment declares, and the default parameter values,
	/// parameter types and property types of captured members, are read once from the exposed
	/// types of this assembly.
	/// </summary>
	public abstract class FastReflectionBase
	{
		private struct CapturedMember
		{
			public ActionCapture capture;
			public Type resultType;
			public MemberInfo member;
			public Type actionType;
		}

		/// <summary>
		/// The types registered with each type whose members have reflectors; GameModelAccessors
		/// registers none, its members being static and needing no instance.
		/// </summary>
		protected Dictionary<Type, Type[]> typev = new Dictionary<Type, Type[]>();

		private Dictionary<Type, Dictionary<string, PsuedoReflector>> getReflectors = new Dictionary<Type, Dictionary<string, PsuedoReflector>>();
		private Dictionary<Type, Dictionary<string, PsuedoReflector>> setReflectors = new Dictionary<Type, Dictionary<string, PsuedoReflector>>();
		private Dictionary<Type, Dictionary<string, PsuedoReflector>> callReflectors = new Dictionary<Type, Dictionary<string, PsuedoReflector>>();

		// The reflector found for each member, null when none is registered, so the lookup runs
		// once per member.
		private Dictionary<MemberInfo, PsuedoReflector> foundGets = new Dictionary<MemberInfo, PsuedoReflector>();
		private Dictionary<MemberInfo, PsuedoReflector> foundSets = new Dictionary<MemberInfo, PsuedoReflector>();
		private Dictionary<MemberInfo, PsuedoReflector> foundCalls = new Dictionary<MemberInfo, PsuedoReflector>();

		private bool capturesRead = false;
		private List<CapturedMember> captures = new List<CapturedMember>();
		private Dictionary<string, Dictionary<string, object>> defaultParamValues = new Dictionary<string, Dictionary<string, object>>();
		private Dictionary<string, Type[]> methodParamTypes = new Dictionary<string, Type[]>();
		private Dictionary<string, Type> propertyTypes = new Dictionary<string, Type>();

		protected FastReflectionBase()
		{
			EnableFastReflection(true);
		}

		protected void AddGetReflector(Type type, string member, PsuedoReflector reflector)
		{
			Add(getReflectors, type, member, reflector);
		}

		protected void AddSetReflector(Type type, string member, PsuedoReflector reflector)
		{
			Add(setReflectors, type, member, reflector);
		}

		/// <summary>
		/// Overloads are told apart by their parameter types.
		/// </summary>
		protected void AddCallReflector(Type type, string method, Type[] parameterTypes, PsuedoReflector reflector)
		{
			Add(callReflectors, type, CallKey(method, parameterTypes), reflector);
		}

		/// <summary>
		/// Installs the nine AOTEmitter hooks, or removes them so that every access goes through
		/// plain reflection.
		/// </summary>
		public void EnableFastReflection(bool enable)
		{
			if (enable)
			{
				AOTEmitter.ReflectionMethodDelegate = FastReflectionMethodDelegate;
				AOTEmitter.ReflectionPropertyGetDelegate = FastReflectionPropertyGetDelegate;
				AOTEmitter.ReflectionPropertySetDelegate = FastReflectionPropertySetDelegate;
				AOTEmitter.ReflectionFieldGetDelegate = FastReflectionFieldGetDelegate;
				AOTEmitter.ReflectionFieldSetDelegate = FastReflectionFieldSetDelegate;
				AOTEmitter.ReflectionVisitorDelegate = FastExpose;
				AOTEmitter.ReflectionDefaultParamDelegate = FastReflectionGetDefaultParam;
				AOTEmitter.ReflectionMethodParametersDelegate = FastReflectionGetMethodParameterTypes;
				AOTEmitter.ReflectionPropertyTypeDelegate = FastReflectionGetPropertyType;
			}
			else
			{
				AOTEmitter.ReflectionMethodDelegate = null;
				AOTEmitter.ReflectionPropertyGetDelegate = null;
				AOTEmitter.ReflectionPropertySetDelegate = null;
				AOTEmitter.ReflectionFieldGetDelegate = null;
				AOTEmitter.ReflectionFieldSetDelegate = null;
				AOTEmitter.ReflectionVisitorDelegate = null;
				AOTEmitter.ReflectionDefaultParamDelegate = null;
				AOTEmitter.ReflectionMethodParametersDelegate = null;
				AOTEmitter.ReflectionPropertyTypeDelegate = null;
			}
		}

		private static void Add(Dictionary<Type, Dictionary<string, PsuedoReflector>> table, Type type, string key, PsuedoReflector reflector)
		{
			Dictionary<string, PsuedoReflector> members;
			if (!table.TryGetValue(type, out members))
			{
				members = new Dictionary<string, PsuedoReflector>();
				table[type] = members;
			}
			members[key] = reflector;
		}

		private static string CallKey(string method, Type[] parameterTypes)
		{
			string key = method + "(";
			for (int i = 0; i < parameterTypes.Length; i++)
			{
				key += (i > 0 ? "," : string.Empty) + parameterTypes[i].ToString();
			}
			return key + ")";
		}

		/// <summary>
		/// A reflector registered on the type the member was taken from, or on one of its base
		/// types, serves the member.
		/// </summary>
		private static PsuedoReflector Find(Dictionary<Type, Dictionary<string, PsuedoReflector>> table, Dictionary<MemberInfo, PsuedoReflector> found, MemberInfo member)
		{
			PsuedoReflector reflector;
			if (found.TryGetValue(member, out reflector))
			{
				return reflector;
			}
			string key = member.Name;
			MethodInfo method = member as MethodInfo;
			if (method != null)
			{
				ParameterInfo[] parameters = method.GetParameters();
				Type[] types = new Type[parameters.Length];
				for (int i = 0; i < parameters.Length; i++)
				{
					types[i] = parameters[i].ParameterType;
				}
				key = CallKey(method.Name, types);
			}
			for (Type type = member.ReflectedType; type != null && reflector == null; type = type.BaseType)
			{
				Dictionary<string, PsuedoReflector> members;
				if (table.TryGetValue(type, out members))
				{
					members.TryGetValue(key, out reflector);
				}
			}
			found[member] = reflector;
			return reflector;
		}

		private object FastReflectionMethodDelegate(MethodInfo mi, object instance, object[] inputs)
		{
			PsuedoReflector reflector = Find(callReflectors, foundCalls, mi);
			if (reflector == null)
			{
				return mi.Invoke(instance, inputs);
			}
			try
			{
				return reflector.Call(instance, inputs);
			}
			catch (Exception e)
			{
				Debug.LogError("Reflective Method Exception " + e.Message + "\n" + e.StackTrace);
				return null;
			}
		}

		private object FastReflectionPropertyGetDelegate(PropertyInfo pi, object instance, object[] index)
		{
			PsuedoReflector reflector = Find(getReflectors, foundGets, pi);
			if (reflector == null)
			{
				return pi.GetValue(instance, index);
			}
			try
			{
				return reflector.Get(instance, index == null ? -1 : (int)index[0]);
			}
			catch (Exception e)
			{
				Debug.LogError("Reflective Property Get Exception " + e.Message + "\n" + e.StackTrace);
				return null;
			}
		}

		private void FastReflectionPropertySetDelegate(PropertyInfo pi, object instance, object[] index, object value)
		{
			PsuedoReflector reflector = Find(setReflectors, foundSets, pi);
			if (reflector == null)
			{
				pi.SetValue(instance, value, index);
				return;
			}
			try
			{
				reflector.Set(instance, index == null ? -1 : (int)index[0], value);
			}
			catch (Exception e)
			{
				Debug.LogError("Reflective Property Set Exception " + e.Message + "\n" + e.StackTrace);
			}
		}

		/// <summary>
		/// Without a reflector, a non-negative index reads one element of an array field, as in
		/// AOTEmitter.TryFastInvokeFieldGet.
		/// </summary>
		private object FastReflectionFieldGetDelegate(FieldInfo fi, object instance, object[] index)
		{
			PsuedoReflector reflector = Find(getReflectors, foundGets, fi);
			if (reflector != null)
			{
				try
				{
					return reflector.Get(instance, index == null ? -1 : (int)index[0]);
				}
				catch (Exception e)
				{
					Debug.LogError("Reflective Field Get Exception " + e.Message + "\n" + e.StackTrace);
					return null;
				}
			}
			if (index != null && fi.FieldType.IsArray && (int)index[0] >= 0)
			{
				return (fi.GetValue(instance) as IList)[(int)index[0]];
			}
			return fi.GetValue(instance);
		}

		private void FastReflectionFieldSetDelegate(FieldInfo fi, object instance, object[] index, object value)
		{
			PsuedoReflector reflector = Find(setReflectors, foundSets, fi);
			if (reflector != null)
			{
				try
				{
					reflector.Set(instance, index == null ? -1 : (int)index[0], value);
				}
				catch (Exception e)
				{
					Debug.LogError("Reflective Field Set Exception " + e.Message + "\n" + e.StackTrace);
				}
				return;
			}
			if (index != null && fi.FieldType.IsArray && (int)index[0] >= 0)
			{
				(fi.GetValue(instance) as IList)[(int)index[0]] = value;
				return;
			}
			fi.SetValue(instance, value);
		}

		/// <summary>
		/// Visits the type captures and member captures of every exposed type of this assembly.
		/// With canClear set, the captures are dropped afterwards, so a later call visits nothing.
		/// </summary>
		private void FastExpose(ActionReflector visitor, object userData, bool canClear)
		{
			ReadCaptures();
			foreach (CapturedMember captured in captures)
			{
				visitor(captured.capture, captured.resultType, captured.member, captured.actionType, userData);
			}
			if (canClear)
			{
				captures.Clear();
			}
		}

		/// <summary>
		/// Defaults are keyed by method name; a later overload's entry replaces an earlier one's.
		/// A parameter without a default, or whose default is null, gives null.
		/// </summary>
		private object FastReflectionGetDefaultParam(string methodName, string parameterName)
		{
			ReadCaptures();
			Dictionary<string, object> defaults;
			object value = null;
			if (defaultParamValues.TryGetValue(methodName, out defaults))
			{
				defaults.TryGetValue(parameterName, out value);
			}
			return value;
		}

		private Type[] FastReflectionGetMethodParameterTypes(string methodName)
		{
			ReadCaptures();
			Type[] types;
			return methodParamTypes.TryGetValue(methodName, out types) ? (Type[])types.Clone() : null;
		}

		private Type FastReflectionGetPropertyType(string propertyName)
		{
			ReadCaptures();
			Type type;
			return propertyTypes.TryGetValue(propertyName, out type) ? type : null;
		}

		/// <summary>
		/// Walks the exposed types of this assembly once, the way ActionEnvironment visits them,
		/// and records each capture with its method's parameter types and defaults or its
		/// property's type.
		/// </summary>
		private void ReadCaptures()
		{
			if (capturesRead)
			{
				return;
			}
			capturesRead = true;
			foreach (Type type in GetType().Assembly.GetTypes())
			{
				ActionEnvironment.VisitExposedActions(type, RecordCapture, null);
			}
		}

		private void RecordCapture(ActionCapture capture, Type resultType, MemberInfo member, Type actionType, object userData)
		{
			captures.Add(new CapturedMember() { capture = capture, resultType = resultType, member = member, actionType = actionType });

			MethodInfo method = member as MethodInfo;
			if (method != null)
			{
				ParameterInfo[] parameters = method.GetParameters();
				Type[] types = new Type[parameters.Length];
				Dictionary<string, object> defaults = new Dictionary<string, object>();
				for (int i = 0; i < parameters.Length; i++)
				{
					types[i] = parameters[i].ParameterType;
					if (parameters[i].HasDefaultValue)
					{
						defaults[parameters[i].Name] = parameters[i].DefaultValue;
					}
				}
				methodParamTypes[method.Name] = types;
				defaultParamValues[method.Name] = defaults;
			}

			PropertyInfo property = member as PropertyInfo;
			if (property != null)
			{
				propertyTypes[property.Name] = property.PropertyType;
			}
		}
	}
}
