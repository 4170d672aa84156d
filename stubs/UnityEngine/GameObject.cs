// Stand-in for the game engine: GameObject, the holder of components, with activation and
// the list of objects in the running scene.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		// every live object of the running scene (not assets loaded through Resources)
		static readonly List<GameObject> scene = new List<GameObject>();

		internal readonly List<Component> components = new List<Component>();
		internal bool isAsset;
		internal bool keepOnLoad;
		// a blank stand-in for a prefab or art the game does not ship (see TakeOnAskedComponent)
		internal bool isPlaceholder;
		// built by the stand-in for content the game does not ship: a placeholder, a prefab built
		// from a component's name, or an object made for one of their stored references
		internal bool isStandIn;
		bool selfActive = true;
		Transform ownTransform;

		public GameObject(string name) : this(name, EngineLoop.CreatingAsset)
		{
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			isAsset = asset;
			ownTransform = new Transform();
			ownTransform.Attach(this);
			components.Add(ownTransform);
			if (!isAsset)
				scene.Add(this);
		}

		internal static IEnumerable<GameObject> SceneObjects()
		{
			foreach (GameObject go in scene.ToArray())
			{
				if (!go.destroyed)
					yield return go;
			}
		}

		internal IEnumerable<Component> ComponentList()
		{
			return components.ToArray();
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public Transform transform
		{
			get { return ownTransform; }
		}

		public int layer { get; set; }

		public string tag { get; set; } = "Untagged";

		public bool activeInHierarchy
		{
			get
			{
				if (!selfActive || destroyed)
					return false;
				Transform p = ownTransform.parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		public bool activeSelf
		{
			get { return selfActive; }
		}

		internal void SetActiveFlag(bool value)
		{
			selfActive = value;
		}

		public void SetActive(bool value)
		{
			if (selfActive == value || destroyed)
				return;
			bool before = activeInHierarchy;
			selfActive = value;
			bool after = activeInHierarchy;
			if (before != after)
				HierarchyActivationChanged(after);
		}

		// Runs Awake/OnEnable or OnDisable over this object and its children whose
		// activeInHierarchy just changed.
		internal void HierarchyActivationChanged(bool nowActive)
		{
			if (isAsset)
				return;
			if (nowActive)
			{
				foreach (Component c in ComponentList())
					c.ActivateInScene();
			}
			else
			{
				foreach (Component c in ComponentList())
				{
					c.DeactivateInScene();
					if (c is MonoBehaviour)
						((MonoBehaviour)c).StopAllCoroutines();
				}
			}
			foreach (Transform child in ownTransform.ChildList())
			{
				if (child.gameObject.activeSelf)
					child.gameObject.HierarchyActivationChanged(nowActive);
			}
		}

		// ---- components ----

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (req.m_Type0 != null && GetComponent(req.m_Type0) == null)
					AddComponent(req.m_Type0);
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			if (!SerializedData.IsEngineType(componentType))
				SerializedData.ApplyDefaults(c, 0);
			AttachComponent(c);
			// the new component and the objects made for its references wake once all are in
			if (activeInHierarchy && !isAsset)
				HierarchyActivationChanged(true);
			return c;
		}

		internal void AttachComponent(Component c)
		{
			c.Attach(this);
			components.Add(c);
		}

		internal void DetachComponent(Component c)
		{
			components.Remove(c);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (!c.destroyed && type.IsInstanceOfType(c))
					return c;
			}
			return isPlaceholder ? TakeOnAskedComponent(type) : null;
		}

		// A blank placeholder stands for a prefab whose content is not shipped: asked for a
		// component class that nothing derives from, or a derived script class by its own name
		// (Resources.CanTakeOn), it takes that component on (its references filled as a prefab's
		// are), since the asking code names what the prefab holds.
		Component TakeOnAskedComponent(Type type)
		{
			if (destroyed || !Resources.CanTakeOn(type))
				return null;
			// with the components it requires, as AddComponent adds them
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (req.m_Type0 != null && GetComponent(req.m_Type0) == null)
					AddComponent(req.m_Type0);
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			if (!SerializedData.IsEngineType(type))
				SerializedData.ApplyDefaults(c, 0);
			AttachComponent(c);
			bool was = EngineLoop.CreatingAsset;
			EngineLoop.CreatingAsset = isAsset;
			try
			{
				Resources.FillReferences(this, 1);
			}
			finally
			{
				EngineLoop.CreatingAsset = was;
			}
			// the new component and the objects made for its references wake once all are in
			if (activeInHierarchy && !isAsset)
				HierarchyActivationChanged(true);
			return c;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> list = new List<Component>();
			foreach (Component c in components)
			{
				if (!c.destroyed && type.IsInstanceOfType(c))
					list.Add(c);
			}
			return list.ToArray();
		}

		public Component GetComponentInChildren(Type type)
		{
			if (!activeInHierarchy && !isAsset)
				return null;
			Component c = FindInTree(type);
			return c ?? (isPlaceholder ? TakeOnAskedComponent(type) : null);
		}

		Component FindInTree(Type type)
		{
			foreach (Component own in components)
			{
				if (!own.destroyed && type.IsInstanceOfType(own))
					return own;
			}
			foreach (Transform child in ownTransform.ChildList())
			{
				if (!child.gameObject.activeInHierarchy && !isAsset)
					continue;
				Component c = child.gameObject.FindInTree(type);
				if (c != null)
					return c;
			}
			return null;
		}

		public T GetComponentInChildren<T>()
		{
			return (T)(object)GetComponentInChildren(typeof(T));
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(type, includeInactive, list);
			return list.ToArray();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> list = new List<T>();
			foreach (Component c in GetComponentsInChildren(typeof(T), includeInactive))
				list.Add((T)(object)c);
			return list.ToArray();
		}

		void CollectInChildren(Type type, bool includeInactive, List<Component> list)
		{
			if (!includeInactive && !isAsset && !activeInHierarchy)
				return;
			list.AddRange(GetComponents(type));
			foreach (Transform child in ownTransform.ChildList())
				child.gameObject.CollectInChildren(type, includeInactive, list);
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = ownTransform; t != null; t = t.parent)
			{
				Component c = t.gameObject.GetComponent(type);
				if (c != null)
					return c;
			}
			return null;
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		// the 4.x-era shortcuts
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>() ?? TakeOnCollider(); } }

		// The code reads the collider of a control whose prefab content is not shipped (a button,
		// input or list whose clicks it turns on and off); such UI controls carry a box collider.
		Collider TakeOnCollider()
		{
			return isStandIn && !destroyed ? AddComponent<BoxCollider>() : null;
		}

		// ---- messages ----

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in ComponentList())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.destroyed && Messages.Send(mb, methodName, value, value != null))
					received = true;
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// ---- finding ----

		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			string path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			foreach (GameObject go in SceneObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				if (slash < 0)
				{
					if (go.name == name)
						return go;
				}
				else if (go.transform.parent == null && go.name == first)
				{
					Transform t = go.transform.Find(path.Substring(slash + 1));
					if (t != null && t.gameObject.activeInHierarchy)
						return t.gameObject;
				}
			}
			return null;
		}

		// ---- destruction ----

		internal override void DestroyNow()
		{
			if (destroyed)
				return;
			bool wasActive = activeInHierarchy;
			foreach (Transform child in ownTransform.ChildList())
				child.gameObject.DestroyNow();
			foreach (Component c in ComponentList())
			{
				if (c != ownTransform)
					c.DestroyComponent(wasActive);
			}
			Transform p = ownTransform.parent;
			if (p != null)
				p.RemoveChild(ownTransform);
			ownTransform.destroyed = true;
			destroyed = true;
			scene.Remove(this);
		}

		// Turns an asset tree (a loaded prefab) into scene objects: used for the clone.
		internal void EnterScene()
		{
			if (!isAsset)
				return;
			isAsset = false;
			scene.Add(this);
			foreach (Transform child in ownTransform.ChildList())
				child.gameObject.EnterScene();
		}

		internal static void MarkAssetTree(GameObject go)
		{
			if (!go.isAsset)
			{
				go.isAsset = true;
				scene.Remove(go);
			}
			foreach (Transform child in go.transform.ChildList())
				MarkAssetTree(child.gameObject);
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}
}
