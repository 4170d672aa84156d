// Stand-in for the game engine: Component, Behaviour and MonoBehaviour (the scripts' base),
// with the activation calls (Awake, OnEnable, OnDisable, OnDestroy) and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject owner;
		internal bool awoken;
		internal bool enabledInScene;

		internal void Attach(GameObject go)
		{
			owner = go;
		}

		public GameObject gameObject
		{
			get { return owner; }
		}

		public Transform transform
		{
			get { return owner == null ? null : owner.transform; }
		}

		public override string name
		{
			get { return owner == null ? base.name : owner.name; }
			set
			{
				if (owner == null)
					base.name = value;
				else
					owner.name = value;
			}
		}

		public string tag
		{
			get { return owner.tag; }
			set { owner.tag = value; }
		}

		// the 3.x-era property: the game object's activation
		public bool active
		{
			get { return owner.activeInHierarchy; }
			set { owner.SetActive(value); }
		}

		public T GetComponent<T>() { return owner.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }

		public void SendMessage(string methodName) { owner.SendMessage(methodName); }

		public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }

		// the 4.x-era shortcuts
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Rigidbody2D rigidbody2D { get { return GetComponent<Rigidbody2D>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public ConstantForce constantForce { get { return GetComponent<ConstantForce>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public GUIText guiText { get { return GetComponent<GUIText>(); } }
		public NetworkView networkView { get { return GetComponent<NetworkView>(); } }
		public GUIElement guiElement { get { return GetComponent<GUIElement>(); } }
		public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }
		public Collider collider { get { return owner.collider; } }
		public Collider2D collider2D { get { return GetComponent<Collider2D>(); } }
		public HingeJoint hingeJoint { get { return GetComponent<HingeJoint>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		internal virtual bool IsEnabledFlag
		{
			get { return true; }
		}

		// The object entered the active scene: Awake once, then OnEnable when enabled.
		internal void ActivateInScene()
		{
			if (destroyed || owner == null || owner.isAsset)
				return;
			if (!awoken)
			{
				awoken = true;
				EngineLoop.Register(this);
				OnAwake();
				if (destroyed || !owner.activeInHierarchy)
					return;
			}
			if (IsEnabledFlag && !enabledInScene)
			{
				enabledInScene = true;
				OnEnabled();
			}
		}

		internal void DeactivateInScene()
		{
			if (enabledInScene)
			{
				enabledInScene = false;
				OnDisabled();
			}
		}

		internal virtual void OnAwake() { }
		internal virtual void OnEnabled() { }
		internal virtual void OnDisabled() { }
		internal virtual void OnDestroyed() { }

		internal void DestroyComponent(bool wasActive)
		{
			if (destroyed)
				return;
			DeactivateInScene();
			if (awoken)
				OnDestroyed();
			destroyed = true;
			if (owner != null)
				owner.DetachComponent(this);
		}

		internal override void DestroyNow()
		{
			if (this is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed.");
				return;
			}
			DestroyComponent(owner != null && owner.activeInHierarchy);
		}
	}

	public class Behaviour : Component
	{
		bool enabledFlag = true;

		public bool enabled
		{
			get { return enabledFlag; }
			set
			{
				if (enabledFlag == value)
					return;
				enabledFlag = value;
				if (owner == null || owner.isAsset || !owner.activeInHierarchy || !awoken)
					return;
				if (value)
					ActivateInScene();
				else
					DeactivateInScene();
			}
		}

		internal void SetEnabledFlag(bool value)
		{
			enabledFlag = value;
		}

		public bool isActiveAndEnabled
		{
			get { return enabledFlag && owner != null && owner.activeInHierarchy; }
		}

		internal override bool IsEnabledFlag
		{
			get { return enabledFlag; }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		public bool useGUILayout { get; set; } = true;

		internal override void OnAwake()
		{
			Messages.Send(this, "Awake", null, false);
		}

		internal override void OnEnabled()
		{
			Messages.Send(this, "OnEnable", null, false);
		}

		internal override void OnDisabled()
		{
			Messages.Send(this, "OnDisable", null, false);
		}

		internal override void OnDestroyed()
		{
			StopAllCoroutines();
			Messages.Send(this, "OnDestroy", null, false);
		}

		// ---- coroutines ----

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
				throw new ArgumentNullException("routine");
			Coroutine c = new Coroutine(this, routine, null);
			if (owner == null || owner.isAsset || !owner.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				c.done = true;
				return c;
			}
			coroutines.Add(c);
			c.Step();
			return c;
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			foreach (MethodInfo m in Messages.Find(GetType(), methodName))
			{
				int n = m.GetParameters().Length;
				if (n > 1 || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
					continue;
				IEnumerator routine = (IEnumerator)m.Invoke(this, n == 0 ? new object[0] : new object[] { value });
				Coroutine c = new Coroutine(this, routine, methodName);
				// Unlike the IEnumerator overload, this logs no error; Unity logs the
				// inactive-object error for both.
				if (owner == null || !owner.activeInHierarchy)
				{
					c.done = true;
					return c;
				}
				coroutines.Add(c);
				c.Step();
				return c;
			}
			Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
			return null;
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.methodName == methodName)
					c.Stop();
			}
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in coroutines.ToArray())
				c.Stop();
		}
	}
}
