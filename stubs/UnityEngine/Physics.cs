// Stand-in for the game engine: colliders and Physics. Nothing is simulated: colliders hold their
// settings, and a raycast meets the box colliders of the scene's active objects on its layers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		bool isEnabled = true;

		public bool enabled
		{
			get { return isEnabled; }
			set { isEnabled = value; }
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		// the box in world space (scaled and moved with its transform)
		public Bounds bounds
		{
			get
			{
				Vector3 s = Vector3.Scale(size, transform.lossyScale);
				return new Bounds(transform.TransformPoint(center), new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
			}
		}
	}

	public class Collider2D : Behaviour
	{
	}

	public class Rigidbody : Component
	{
	}

	public class Rigidbody2D : Component
	{
	}

	public class ConstantForce : Behaviour
	{
	}

	public class HingeJoint : Component
	{
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Collider collider;

	}

	public static class Physics
	{
		// the nearest hit
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			List<RaycastHit> hits = Hits(ray, maxDistance, layerMask);
			hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
			return hits.Count > 0;
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
		{
			return Hits(new Ray(origin, direction), maxDistance, layerMask).ToArray();
		}

		// Where the ray enters the world bounds of each enabled box collider of an active object
		// on a layer of the mask, within maxDistance, nearest first.
		static List<RaycastHit> Hits(Ray ray, float maxDistance, int layerMask)
		{
			List<KeyValuePair<float, RaycastHit>> found = new List<KeyValuePair<float, RaycastHit>>();
			foreach (Object o in Object.SceneObjectsOfType(typeof(BoxCollider), false))
			{
				BoxCollider box = (BoxCollider)o;
				float distance;
				if (box.enabled && (layerMask & (1 << box.gameObject.layer)) != 0 && Enters(ray, box.bounds, out distance) && distance <= maxDistance)
					found.Add(new KeyValuePair<float, RaycastHit>(distance, new RaycastHit { point = ray.origin + ray.direction * distance, collider = box }));
			}
			found.Sort((a, b) => a.Key.CompareTo(b.Key));
			return found.ConvertAll(f => f.Value);
		}

		// the distance along the ray to where it enters the box (0 from inside it)
		static bool Enters(Ray ray, Bounds box, out float distance)
		{
			float near = 0f, far = float.MaxValue;
			float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
			float[] min = { box.min.x, box.min.y, box.min.z }, max = { box.max.x, box.max.y, box.max.z };
			distance = 0f;
			for (int i = 0; i < 3; i++)
			{
				if (d[i] == 0f)
				{
					if (o[i] < min[i] || o[i] > max[i])
						return false;
					continue;
				}
				float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
				if (near > far)
					return false;
			}
			distance = near;
			return true;
		}
	}

	public static class GeometryUtility
	{
		public static Plane[] CalculateFrustumPlanes(Matrix4x4 m)
		{
			Plane[] planes = new Plane[6];
			for (int i = 0; i < 6; i++)
			{
				int row = i / 2;
				float sign = i % 2 == 0 ? 1f : -1f;
				Vector3 n = new Vector3(m.m30 + sign * m[row, 0], m.m31 + sign * m[row, 1], m.m32 + sign * m[row, 2]);
				float d = m.m33 + sign * m[row, 3];
				float len = n.magnitude;
				planes[i] = len == 0f ? new Plane(Vector3.up, 0f) : new Plane(n / len, d / len);
			}
			return planes;
		}

		// Whether the box is at least partly inside every plane.
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			foreach (Plane p in planes)
			{
				Vector3 n = p.normal;
				Vector3 far = bounds.center + new Vector3(Math.Sign(n.x) * bounds.extents.x, Math.Sign(n.y) * bounds.extents.y, Math.Sign(n.z) * bounds.extents.z);
				if (p.GetDistanceToPoint(far) < 0f)
					return false;
			}
			return true;
		}
	}
}
