// Stand-in for the game engine: calling a script's message methods (Awake, Start, Update,
// SendMessage, network messages...) by name, as the engine does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();

		// The methods of that name, the most derived first.
		internal static MethodInfo[] Find(Type type, string name)
		{
			(Type, string) key = (type, name);
			MethodInfo[] found;
			if (cache.TryGetValue(key, out found))
				return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name == name && !m.IsGenericMethodDefinition)
						list.Add(m);
				}
				if (list.Count > 0)
					break;
			}
			found = list.ToArray();
			cache[key] = found;
			return found;
		}

		// Calls the named method with no argument (or the one given); an IEnumerator result
		// runs as a coroutine. Returns whether the script has such a method.
		internal static bool Send(MonoBehaviour mb, string name, object arg, bool hasArg)
		{
			MethodInfo[] methods = Find(mb.GetType(), name);
			MethodInfo chosen = null;
			foreach (MethodInfo m in methods)
			{
				int n = m.GetParameters().Length;
				if (hasArg && n == 1 && (arg == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(arg)))
				{
					chosen = m;
					break;
				}
				if (n == 0 && chosen == null)
					chosen = m;
				if (!hasArg && n == 1 && chosen == null)
					chosen = m;
			}
			if (chosen == null)
				return false;
			object[] args;
			if (chosen.GetParameters().Length == 0)
				args = new object[0];
			else
			{
				Type pt = chosen.GetParameters()[0].ParameterType;
				args = new object[] { hasArg ? arg : (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
			}
			Invoke(mb, chosen, args);
			return true;
		}

		internal static object Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			try
			{
				object result = m.Invoke(mb, args);
				IEnumerator routine = result as IEnumerator;
				if (routine != null)
					return mb.StartCoroutine(routine);
				return result;
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		// A network or application message goes to every script of the scene.
		internal static void Broadcast(string name, object arg, bool hasArg)
		{
			foreach (Object o in Object.SceneObjectsOfType(typeof(MonoBehaviour), false))
			{
				MonoBehaviour mb = (MonoBehaviour)o;
				if (!mb.destroyed)
					Send(mb, name, arg, hasArg);
			}
		}
	}
}
