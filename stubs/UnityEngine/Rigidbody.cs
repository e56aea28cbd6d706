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

		// velocity changes waiting for the next step: per second (forces) and at once (impulses)
		internal Vector3 m_accel;
		internal Vector3 m_dv;
		internal Vector3 m_angAccel;
		internal Vector3 m_dw;

		// the stand-in treats the body as having unit inertia per unit of mass
		public void AddTorque(Vector3 torque) => AddTorque(torque, ForceMode.Force);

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

	public class PhysicMaterial : Object
	{
		public PhysicMaterial() { }
	}

	public enum QueryTriggerInteraction
	{
		UseGlobal = 0,
		Ignore = 1
	}

	public struct RaycastHit
	{
		internal Collider m_Collider;
		internal Vector3 m_Point;
		internal Vector3 m_Normal;
		internal float m_Distance;
		public Vector3 point { get { return m_Point; } set { m_Point = value; } }
		public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
		public Transform transform => m_Collider != null ? m_Collider.transform : null;
	}
}
