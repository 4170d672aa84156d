// Stand-in for the game engine: the base of every engine object (name, identity, destruction,
// instantiation by cloning, finding objects in the running scene).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Only None is defined in this stub; Unity's HideFlags has further members for hiding objects
	/// and for keeping them from being saved.
	/// </summary>
	[Flags]
	public enum HideFlags
	{
		None = 0
	}

	public class Object
	{
		static int nextInstanceID = 1;

		string objectName;
		internal bool destroyed;
		int instanceID = nextInstanceID++;
		static readonly List<WeakReference<Object>> all = new List<WeakReference<Object>>();

		public Object()
		{
			lock (all)
			{
				if (all.Count > 4096 && all.Count % 4096 == 0)
					all.RemoveAll(w => { Object o; return !w.TryGetTarget(out o); });
				all.Add(new WeakReference<Object>(this));
			}
		}

		// every engine object still held and not destroyed (assets and scene objects)
		internal static List<Object> AllLive()
		{
			List<Object> list = new List<Object>();
			lock (all)
			{
				all.RemoveAll(w => { Object o; return !w.TryGetTarget(out o) || o.destroyed; });
				foreach (WeakReference<Object> w in all)
				{
					Object o;
					if (w.TryGetTarget(out o))
						list.Add(o);
				}
			}
			return list;
		}

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		public HideFlags hideFlags { get; set; }

		public override string ToString()
		{
			return (name ?? "") + " (" + GetType().FullName + ")";
		}

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
				return false;
			return this == (Object)other;
		}

		public override int GetHashCode()
		{
			return instanceID;
		}

		static bool IsAlive(Object o)
		{
			return !ReferenceEquals(o, null) && !o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aAlive = IsAlive(a), bAlive = IsAlive(b);
			if (!aAlive && !bAlive)
				return true;
			if (!aAlive || !bAlive)
				return false;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return IsAlive(o);
		}

		// ---- destruction ----

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (!IsAlive(obj))
				return;
			EngineLoop.ScheduleDestroy(obj, Time.time + Math.Max(0f, t));
		}

		public static void DestroyImmediate(Object obj)
		{
			if (IsAlive(obj))
				obj.DestroyNow();
		}

		internal virtual void DestroyNow()
		{
			destroyed = true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			Component c = target as Component;
			if (c != null)
				go = c.gameObject;
			if (go == null)
				return;
			go.transform.root.gameObject.keepOnLoad = true;
		}

		// ---- finding ----

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in SceneObjectsOfType(type, false))
				return o;
			return null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in SceneObjectsOfType(typeof(T), false))
				list.Add((T)o);
			return list.ToArray();
		}

		internal static IEnumerable<Object> SceneObjectsOfType(Type type, bool includeInactive)
		{
			foreach (GameObject go in GameObject.SceneObjects())
			{
				if (!includeInactive && !go.activeInHierarchy)
					continue;
				if (type.IsAssignableFrom(typeof(GameObject)))
					yield return go;
				foreach (Component c in go.ComponentList())
				{
					if (type.IsInstanceOfType(c))
						yield return c;
				}
			}
		}

		// ---- instantiation ----

		public static Object Instantiate(Object original)
		{
			if (!IsAlive(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject;
			if (go != null)
				return Cloner.CloneTree(go, null);
			Component comp = original as Component;
			if (comp != null)
			{
				Dictionary<Object, Object> map = new Dictionary<Object, Object>();
				Cloner.CloneTree(comp.gameObject, map);
				return map[comp];
			}
			return original.CloneAsset();
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object copy = Instantiate(original);
			Transform t = copy is GameObject ? ((GameObject)copy).transform : (copy is Component ? ((Component)copy).transform : null);
			if (t != null)
			{
				t.position = position;
				t.rotation = rotation;
			}
			return copy;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		// A plain asset (material, texture, ...) copies its fields.
		internal virtual Object CloneAsset()
		{
			Object copy = (Object)MemberwiseClone();
			copy.objectName = objectName + "(Clone)";
			copy.instanceID = nextInstanceID++;
			lock (all)
				all.Add(new WeakReference<Object>(copy));
			return copy;
		}
	}
}
