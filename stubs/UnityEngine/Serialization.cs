// Stand-in for the game engine: which fields of a script the engine serializes, the values a
// new component's serialized fields start with, and copying them when an object is cloned.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class SerializedData
	{
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

		internal static bool IsEngineType(Type t)
		{
			return t.Assembly == typeof(Object).Assembly;
		}

		// Fields the engine keeps for a script: public ones and [SerializeField] ones, not
		// static, readonly or [NonSerialized], of a type it can store.
		internal static FieldInfo[] Fields(Type type)
		{
			FieldInfo[] found;
			lock (cache)
			{
				if (cache.TryGetValue(type, out found))
					return found;
			}
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && !IsEngineType(t) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Declared))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
						continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
						continue;
					if (!CanStore(f.FieldType, 0))
						continue;
					list.Add(f);
				}
			}
			found = list.ToArray();
			lock (cache)
				cache[type] = found;
			return found;
		}

		internal static bool CanStore(Type t, int depth)
		{
			if (depth > 1)
				return false;
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal))
				return true;
			if (typeof(Object).IsAssignableFrom(t))
				return true;
			if (IsEngineType(t) && t.IsValueType)
				return true;
			if (t.IsArray)
				return t.GetArrayRank() == 1 && CanStore(t.GetElementType(), depth + 1);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return CanStore(t.GetGenericArguments()[0], depth + 1);
			if (t.IsGenericType || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t))
				return false;
			return t.IsDefined(typeof(SerializableAttribute), false) && !IsEngineType(t);
		}

		static bool IsList(Type t)
		{
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
		}

		// The engine never leaves a stored string, array, list or serializable class empty:
		// they start as "", an empty array or list, or a new instance.
		internal static void ApplyDefaults(object target, int depth)
		{
			if (target == null || depth > 6)
				return;
			foreach (FieldInfo f in Fields(target.GetType()))
			{
				Type t = f.FieldType;
				object v = f.GetValue(target);
				if (v != null || typeof(Object).IsAssignableFrom(t))
				{
					if (v != null && !t.IsValueType && !(v is Object) && !(v is string) && !(v is IList))
						ApplyDefaults(v, depth + 1);
					continue;
				}
				object fresh = null;
				if (t == typeof(string))
					fresh = "";
				else if (t.IsArray)
					fresh = Array.CreateInstance(t.GetElementType(), 0);
				else if (IsList(t))
					fresh = Activator.CreateInstance(t);
				else if (!t.IsValueType)
				{
					try
					{
						fresh = Activator.CreateInstance(t, true);
					}
					catch (Exception)
					{
						fresh = null;
					}
					if (fresh != null)
						ApplyDefaults(fresh, depth + 1);
				}
				if (fresh != null)
					f.SetValue(target, fresh);
			}
		}

		// Copies the stored fields of one script into another, pointing references into the
		// cloned tree at their clones.
		internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in Fields(from.GetType()))
				f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map, 0));
		}

		internal static object CopyValue(object v, Type declared, Dictionary<Object, Object> map, int depth)
		{
			if (v == null)
				return null;
			Object o = v as Object;
			if (o != null)
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			if (v is string || v.GetType().IsPrimitive || v.GetType().IsEnum)
				return v;
			Type t = v.GetType();
			if (t.IsArray)
			{
				Array src = (Array)v;
				Array dst = Array.CreateInstance(t.GetElementType(), src.Length);
				for (int i = 0; i < src.Length; i++)
					dst.SetValue(CopyValue(src.GetValue(i), t.GetElementType(), map, depth + 1), i);
				return dst;
			}
			if (IsList(t))
			{
				IList src = (IList)v;
				IList dst = (IList)Activator.CreateInstance(t);
				foreach (object item in src)
					dst.Add(CopyValue(item, t.GetGenericArguments()[0], map, depth + 1));
				return dst;
			}
			if (IsEngineType(t) || depth > 6)
				return v;
			object copy;
			try
			{
				copy = t.IsValueType ? v : Activator.CreateInstance(t, true);
			}
			catch (Exception)
			{
				return v;
			}
			if (t.IsValueType)
			{
				// boxed copy of the struct, then its stored fields
				copy = RuntimeHelpers(v);
			}
			foreach (FieldInfo f in Fields(t))
				f.SetValue(copy, CopyValue(f.GetValue(v), f.FieldType, map, depth + 1));
			return copy;
		}

		static object RuntimeHelpers(object boxedStruct)
		{
			MethodInfo clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
			return clone.Invoke(boxedStruct, null);
		}
	}
}
