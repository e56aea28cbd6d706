// A stand-in for the game engine's API (UnityEngine.Rigidbody and the 3D physics data types): a body that
// Physics.Step moves by its velocity (and gravity) on each fixed step; forces added between steps are applied
// at the next step, as in the engine. Kinematic bodies are not moved by velocity.
using System;

namespace UnityEngine
{
	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezeRotationX = 16,
		FreezeRotationY = 32,
		FreezeRotationZ = 64,
		FreezePosition = 14,
		FreezeRotation = 112,
		FreezeAll = 126
	}

	public enum ForceMode
	{
		Force = 0,
		Acceleration = 5,
		Impulse = 1,
		VelocityChange = 2
	}

	public enum RigidbodyInterpolation
	{
		None = 0,
		Interpolate = 1,
		Extrapolate = 2
	}

	public enum CollisionDetectionMode
	{
		Discrete = 0,
		Continuous = 1,
		ContinuousDynamic = 2,
		ContinuousSpeculative = 3
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		// radians per second
		public Vector3 angularVelocity;
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public bool useGravity = true;
		public bool isKinematic;
		public bool detectCollisions = true;
		public RigidbodyConstraints constraints = RigidbodyConstraints.None;
		public float maxAngularVelocity = 7f;
		public RigidbodyInterpolation interpolation = RigidbodyInterpolation.None;
		public CollisionDetectionMode collisionDetectionMode = CollisionDetectionMode.Discrete;

		// velocity changes waiting for the next step: per second (forces) and at once (impulses)
		internal Vector3 m_accel;
		internal Vector3 m_dv;
		internal Vector3 m_angAccel;
		internal Vector3 m_dw;

		public bool freezeRotation
		{
			get { return (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation; }
			set
			{
				if (value) constraints |= RigidbodyConstraints.FreezeRotation;
				else constraints &= ~RigidbodyConstraints.FreezeRotation;
			}
		}

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		public void MovePosition(Vector3 position) { transform.position = position; }
		public void MoveRotation(Quaternion rot) { transform.rotation = rot; }

		public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);
		public void AddForce(float x, float y, float z) => AddForce(new Vector3(x, y, z), ForceMode.Force);
		public void AddForce(float x, float y, float z, ForceMode mode) => AddForce(new Vector3(x, y, z), mode);

		public void AddForce(Vector3 force, ForceMode mode)
		{
			float m = mass > 0f ? mass : 1f;
			switch (mode)
			{
				case ForceMode.Force: m_accel += force / m; break;
				case ForceMode.Acceleration: m_accel += force; break;
				case ForceMode.Impulse: m_dv += force / m; break;
				case ForceMode.VelocityChange: m_dv += force; break;
			}
		}

		public void AddRelativeForce(Vector3 force) => AddForce(transform.rotation * force, ForceMode.Force);
		public void AddRelativeForce(Vector3 force, ForceMode mode) => AddForce(transform.rotation * force, mode);

		// the stand-in treats the body as having unit inertia per unit of mass
		public void AddTorque(Vector3 torque) => AddTorque(torque, ForceMode.Force);
		public void AddTorque(float x, float y, float z) => AddTorque(new Vector3(x, y, z), ForceMode.Force);
		public void AddTorque(float x, float y, float z, ForceMode mode) => AddTorque(new Vector3(x, y, z), mode);

		public void AddTorque(Vector3 torque, ForceMode mode)
		{
			float m = mass > 0f ? mass : 1f;
			switch (mode)
			{
				case ForceMode.Force: m_angAccel += torque / m; break;
				case ForceMode.Acceleration: m_angAccel += torque; break;
				case ForceMode.Impulse: m_dw += torque / m; break;
				case ForceMode.VelocityChange: m_dw += torque; break;
			}
		}
	}

	public enum PhysicMaterialCombine
	{
		Average = 0,
		Minimum = 2,
		Multiply = 1,
		Maximum = 3
	}

	public class PhysicMaterial : Object
	{
		public float dynamicFriction = 0.6f;
		public float staticFriction = 0.6f;
		public float bounciness;
		public PhysicMaterialCombine frictionCombine = PhysicMaterialCombine.Average;
		public PhysicMaterialCombine bounceCombine = PhysicMaterialCombine.Average;

		public PhysicMaterial() { }
		public PhysicMaterial(string name) { this.name = name; }
	}

	public enum QueryTriggerInteraction
	{
		UseGlobal = 0,
		Ignore = 1,
		Collide = 2
	}

	public struct RaycastHit
	{
		internal Collider m_Collider;
		internal Vector3 m_Point;
		internal Vector3 m_Normal;
		internal float m_Distance;

		public Collider collider => m_Collider;
		public Vector3 point { get { return m_Point; } set { m_Point = value; } }
		public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
		public float distance { get { return m_Distance; } set { m_Distance = value; } }
		public Transform transform => m_Collider != null ? m_Collider.transform : null;
		public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
	}

	public struct ContactPoint
	{
		internal Vector3 m_Point;
		internal Vector3 m_Normal;
		internal Collider m_This;
		internal Collider m_Other;
		internal float m_Separation;

		public Vector3 point => m_Point;
		public Vector3 normal => m_Normal;
		public Collider thisCollider => m_This;
		public Collider otherCollider => m_Other;
		public float separation => m_Separation;
	}

	// what OnCollisionEnter/Stay/Exit receive: the other collider and the contact
	public class Collision
	{
		internal Collider m_Collider;
		internal Vector3 m_RelativeVelocity;
		internal ContactPoint[] m_Contacts = new ContactPoint[0];

		public Collider collider => m_Collider;
		public GameObject gameObject => m_Collider != null ? m_Collider.gameObject : null;
		public Transform transform => m_Collider != null ? m_Collider.transform : null;
		public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
		public Vector3 relativeVelocity => m_RelativeVelocity;
		public ContactPoint[] contacts => m_Contacts;
		public int contactCount => m_Contacts.Length;
		public ContactPoint GetContact(int index) => m_Contacts[index];
	}
}
