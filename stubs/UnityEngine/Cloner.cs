// Stand-in for the game engine: Instantiate's copy of a GameObject tree, its components and
// their stored fields, with references inside the tree pointed at the copies.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			if (map == null)
				map = new Dictionary<Object, Object>();
			GameObject root;
			bool was = EngineLoop.CreatingAsset;
			EngineLoop.CreatingAsset = true;
			try
			{
				root = Shell(source, map);
			}
			finally
			{
				EngineLoop.CreatingAsset = was;
			}
			foreach (KeyValuePair<Object, Object> kv in new List<KeyValuePair<Object, Object>>(map))
			{
				Component from = kv.Key as Component;
				if (from != null && !(from is Transform))
					CopyComponent(from, (Component)kv.Value, map);
			}
			root.name = source.name + "(Clone)";
			root.transform.localPosition = source.transform.position;
			root.transform.localRotation = source.transform.rotation;
			root.transform.localScale = source.transform.localScale;
			root.EnterScene();
			if (root.activeInHierarchy)
				root.HierarchyActivationChanged(true);
			return root;
		}

		static GameObject Shell(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name, true);
			copy.layer = source.layer;
			copy.tag = source.tag;
			copy.SetActiveFlag(source.activeSelf);
			copy.keepOnLoad = false;
			copy.isPlaceholder = source.isPlaceholder;
			copy.isStandIn = source.isStandIn;
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			foreach (Component c in source.ComponentList())
			{
				if (c is Transform || c.destroyed)
					continue;
				Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.AttachComponent(nc);
				map[c] = nc;
			}
			foreach (Transform child in source.transform.ChildList())
			{
				GameObject childCopy = Shell(child.gameObject, map);
				childCopy.transform.SetParent(copy.transform, false);
			}
			return copy;
		}

		static void CopyComponent(Component from, Component to, Dictionary<Object, Object> map)
		{
			Behaviour b = from as Behaviour;
			if (b != null)
				((Behaviour)to).SetEnabledFlag(b.enabled);
			for (Type t = from.GetType(); t != null && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				if (!SerializedData.IsEngineType(t))
					continue;
				// the engine's own components keep all their settings
				foreach (FieldInfo f in t.GetFields(Declared))
				{
					if (!f.IsInitOnly && !f.IsLiteral)
						f.SetValue(to, SerializedData.CopyValue(f.GetValue(from), f.FieldType, map, 7));
				}
			}
			if (!SerializedData.IsEngineType(from.GetType()))
				SerializedData.CopyFields(from, to, map);
		}
	}
}
