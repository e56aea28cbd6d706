// A stand-in for the game engine's API (UnityEngine.Collider and its kinds): shapes in world space that
// Physics tests. Boxes are oriented boxes (centre and size scaled by the transform), spheres and capsules are
// segments with a radius; a MeshCollider is the box of its object's renderer (or a unit cube). A BoxCollider whose
// size was never set takes its renderer's box, as the engine fits a new one.
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		bool m_enabled = true;

		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
		public bool isTrigger;

		public Rigidbody attachedRigidbody => gameObject != null ? GetComponentInParent<Rigidbody>() : null;

		internal virtual PhysicsShape WorldShape => PhysicsShape.FromBox(transform, Vector3.zero, Vector3.one);
	}

	public class BoxCollider : Collider
	{
		Vector3 m_center;
		Vector3 m_size = Vector3.one;
		bool m_fitted;

		// a new box fits its object's renderer once, as the engine does when the collider is added
		void Fit()
		{
			if (m_fitted) return;
			m_fitted = true;
			Renderer r = gameObject != null ? GetComponent<Renderer>() : null;
			if (r != null)
			{
				Bounds b = r.LocalBounds;
				if (b.size.sqrMagnitude > 0f)
				{
					m_center = b.center;
					m_size = b.size;
				}
			}
		}

		public Vector3 center
		{
			get { Fit(); return m_center; }
			set { Fit(); m_center = value; }
		}

		public Vector3 size
		{
			get { Fit(); return m_size; }
			set { Fit(); m_size = value; }
		}

		internal override PhysicsShape WorldShape => PhysicsShape.FromBox(transform, center, size);
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		internal override PhysicsShape WorldShape => PhysicsShape.FromCapsule(transform, center, radius, radius * 2f, 1);
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		// 0 = X, 1 = Y, 2 = Z
		public int direction = 1;

		internal override PhysicsShape WorldShape => PhysicsShape.FromCapsule(transform, center, radius, height, direction);
	}

	public class MeshCollider : Collider
	{
		internal override PhysicsShape WorldShape
		{
			get
			{
				Renderer r = GetComponent<Renderer>();
				if (r != null)
				{
					Bounds b = r.LocalBounds;
					if (b.size.sqrMagnitude > 0f) return PhysicsShape.FromBox(transform, b.center, b.size);
				}
				return PhysicsShape.FromBox(transform, Vector3.zero, Vector3.one);
			}
		}
	}
}
