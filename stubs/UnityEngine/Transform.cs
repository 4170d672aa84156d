// Stand-in for the game engine: Transform, the parent/child tree of objects with local and
// world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Each Transform keeps a parent link and an ordered child list. World position, rotation and
	/// lossy scale are worked out on every read by walking up the parents, and the setters convert
	/// back to local values. SetParent moves the child between lists and keeps world values when
	/// asked. It also tells the GameObject when its asset or active state changes. Dividing by a
	/// zero parent scale leaves the value undivided.
	/// </summary>
	public enum Space
	{
		World = 0,
		Self = 1
	}

	public class Transform : Component, IEnumerable
	{
		Transform parentTransform;
		readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; } = Vector3.zero;
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		internal Transform()
		{
		}

		internal List<Transform> ChildList()
		{
			return new List<Transform>(children);
		}

		internal void RemoveChild(Transform child)
		{
			children.Remove(child);
			if (child.parentTransform == this)
				child.parentTransform = null;
		}

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			if (ReferenceEquals(newParent, null) || newParent.destroyed)
				newParent = null;
			if (newParent == parentTransform)
				return;
			for (Transform t = newParent; t != null; t = t.parentTransform)
			{
				if (t == this)
					throw new InvalidOperationException("Cannot make a transform a child of itself.");
			}
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			bool wasActive = gameObject.activeInHierarchy;
			if (parentTransform != null)
				parentTransform.children.Remove(this);
			parentTransform = newParent;
			if (newParent != null)
			{
				newParent.children.Add(this);
				if (newParent.gameObject.isAsset && !gameObject.isAsset)
					GameObject.MarkAssetTree(gameObject);
				else if (!newParent.gameObject.isAsset && gameObject.isAsset)
					gameObject.EnterScene();
			}
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
				localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			bool nowActive = gameObject.activeInHierarchy;
			if (wasActive != nowActive)
				gameObject.HierarchyActivationChanged(nowActive);
		}

		static float Div(float a, float b)
		{
			return b == 0f ? a : a / b;
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.parentTransform != null)
					t = t.parentTransform;
				return t;
			}
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			// An index out of range throws the list's ArgumentOutOfRangeException here, where
			// Unity throws its own out-of-bounds exception.
			return children[index];
		}

		public IEnumerator GetEnumerator()
		{
			return ChildList().GetEnumerator();
		}

		public bool IsChildOf(Transform p)
		{
			for (Transform t = this; t != null; t = t.parentTransform)
			{
				if (t == p)
					return true;
			}
			return false;
		}

		// A name, or a path of names split by '/', under this transform.
		public Transform Find(string name)
		{
			Transform current = this;
			foreach (string part in name.Split('/'))
			{
				if (part.Length == 0)
					continue;
				Transform next = null;
				foreach (Transform c in current.children)
				{
					if (c.gameObject.name == part)
					{
						next = c;
						break;
					}
				}
				if (next == null)
					return null;
				current = next;
			}
			return current;
		}

		public Transform FindChild(string name)
		{
			return Find(name);
		}

		// ---- world space ----

		public Vector3 lossyScale
		{
			get
			{
				if (parentTransform == null)
					return localScale;
				return Vector3.Scale(parentTransform.lossyScale, localScale);
			}
		}

		public Vector3 position
		{
			get
			{
				if (parentTransform == null)
					return localPosition;
				return parentTransform.TransformPoint(localPosition);
			}
			set
			{
				localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
			}
		}

		public Quaternion rotation
		{
			get
			{
				if (parentTransform == null)
					return localRotation;
				return parentTransform.rotation * localRotation;
			}
			set
			{
				localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
			}
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 world = localRotation * Vector3.Scale(localScale, p) + localPosition;
			return parentTransform == null ? world : parentTransform.TransformPoint(world);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 local = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(localRotation) * (local - localPosition);
			return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
		}

		public Vector3 TransformDirection(Vector3 d)
		{
			return rotation * d;
		}

		public void Translate(Vector3 translation, Space relativeTo = Space.Self)
		{
			if (relativeTo == Space.World)
				position += translation;
			else
				position += TransformDirection(translation);
		}

		public void Translate(float x, float y, float z, Space relativeTo = Space.Self)
		{
			Translate(new Vector3(x, y, z), relativeTo);
		}

		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self)
				localRotation = localRotation * q;
			else
				rotation = q * rotation;
		}

		public void Rotate(float x, float y, float z, Space relativeTo = Space.Self)
		{
			Rotate(new Vector3(x, y, z), relativeTo);
		}

		public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
		{
			Quaternion q = Quaternion.AngleAxis(angle, relativeTo == Space.Self ? TransformDirection(axis) : axis);
			rotation = q * rotation;
		}

		public void LookAt(Vector3 worldPosition)
		{
			LookAt(worldPosition, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 0f)
				rotation = Quaternion.LookRotation(dir, worldUp);
		}
	}
}
