// Stand-in for the game engine: colliders and Physics. Nothing is simulated: colliders hold their
// settings, and a raycast hits nothing.
using System;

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
		// No physics scene: rays hit nothing.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
		{
			return new RaycastHit[0];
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
