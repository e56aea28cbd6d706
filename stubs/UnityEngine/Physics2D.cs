// A stand-in for the game engine's API (UnityEngine.Physics2D, Rigidbody2D, Collider2D, BoxCollider2D,
// Collision2D): the 2D counterpart of the stand-in's Physics, in the XY plane. On each fixed step
// (Physics.Step) a dynamic Rigidbody2D gets velocity += gravity x gravityScale, drag, constraints, moves, and is
// pushed out of the solid shapes it sinks into; then overlapping pairs (one with a Rigidbody2D) get
// OnTriggerEnter2D/Stay2D/Exit2D(Collider2D) or, with a dynamic body, OnCollisionEnter2D/Stay2D/Exit2D(Collision2D).
// A BoxCollider2D whose size was never set takes its sprite's size, as the engine fits a new one.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Moves 2D bodies and reports their contacts in the manner of UnityEngine.Physics2D, only
	/// simpler. Physics.Step drives Step, which integrates the bodies and pushes dynamic ones out
	/// of solid shapes. It then compares this step's overlapping pairs with the last step's pairs
	/// and sends Enter, Stay or Exit messages. Unlike Unity, this constraints enum lacks the
	/// combined FreezePosition and FreezeAll members.
	/// </summary>
	[Flags]
	public enum RigidbodyConstraints2D
	{
		None = 0,
		FreezePositionX = 1,
		FreezePositionY = 2,
		FreezeRotation = 4
	}

	public enum RigidbodyType2D
	{
		Dynamic = 0,
		Kinematic = 1,
		Static = 2
	}

	public enum ForceMode2D
	{
		/// <summary>
		/// Only Force exists here; Unity's ForceMode2D also has Impulse.
		/// </summary>
		Force = 0
	}

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		// degrees per second
		public float angularVelocity;
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public float gravityScale = 1f;
		public RigidbodyConstraints2D constraints = RigidbodyConstraints2D.None;
		public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
		public bool simulated = true;

		internal Vector2 m_accel;
		internal Vector2 m_dv;
		internal float m_angAccel;
		internal float m_dw;

		public bool isKinematic
		{
			get { return bodyType == RigidbodyType2D.Kinematic; }
			set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
		}

		// the body's turning inertia: that of its boxes (mass spread over them), else of a unit square
		internal float Inertia
		{
			get
			{
				float m = mass > 0f ? mass : 1f;
				float sum = 0f;
				foreach (BoxCollider2D b in GetComponentsInChildren<BoxCollider2D>())
				{
					Vector2 s = Vector2.Scale(b.size, b.transform.lossyScale);
					sum += (s.x * s.x + s.y * s.y) / 12f;
				}
				if (sum <= 0f) sum = 1f / 6f;
				return m * sum;
			}
		}

		public void AddTorque(float torque) => AddTorque(torque, ForceMode2D.Force);

		public void AddTorque(float torque, ForceMode2D mode)
		{
			float change = torque / Inertia * Mathf.Rad2Deg;
			if (mode == ForceMode2D.Force) m_angAccel += change;
			else m_dw += change;
		}
	}

	/// <summary>
	/// A plain Collider2D here is tested as a unit box at its offset; in Unity only its subclasses
	/// give a shape.
	/// </summary>
	public class Collider2D : Behaviour
	{
		Vector2 m_offset;

		public bool isTrigger;

		public Vector2 offset { get { return m_offset; } set { m_offset = value; } }

		public Rigidbody2D attachedRigidbody => gameObject != null ? GetComponentInParent<Rigidbody2D>() : null;

		internal virtual Shape2D WorldShape
		{
			get
			{
				Transform t = transform;
				return Shape2D.Box(t, m_offset, Vector2.one);
			}
		}
	}

	public class BoxCollider2D : Collider2D
	{
		Vector2 m_size = Vector2.one;
		bool m_fitted;

		void Fit()
		{
			if (m_fitted) return;
			m_fitted = true;
			SpriteRenderer r = gameObject != null ? GetComponent<SpriteRenderer>() : null;
			if (r != null && r.sprite != null)
			{
				Bounds b = r.LocalBounds;
				m_size = new Vector2(b.size.x, b.size.y);
				offset = new Vector2(b.center.x, b.center.y);
			}
		}

		public Vector2 size
		{
			get { Fit(); return m_size; }
			set { Fit(); m_size = value; }
		}

		internal override Shape2D WorldShape
		{
			get
			{
				Fit();
				return Shape2D.Box(transform, offset, m_size);
			}
		}
	}

	/// <summary>
	/// Only the other collider's transform is given here; Unity's Collision2D also gives the
	/// colliders, rigidbodies, game object, contact points and relative velocity.
	/// </summary>
	public class Collision2D
	{
		internal Collider2D m_Collider;
		public Transform transform => m_Collider != null ? m_Collider.transform : null;
	}

	// a 2D shape in world XY: an oriented box (not an engine type)
	internal struct Shape2D
	{
		public Vector2 c, ax, ay, h;

		public static Shape2D Box(Transform t, Vector2 offset, Vector2 size)
		{
			Shape2D s = new Shape2D();
			Vector3 world = t.TransformPoint(new Vector3(offset.x, offset.y, 0f));
			Vector3 scale = t.lossyScale;
			Vector3 x = t.rotation * Vector3.right, y = t.rotation * Vector3.up;
			s.c = new Vector2(world.x, world.y);
			s.ax = new Vector2(x.x, x.y).normalized;
			s.ay = new Vector2(y.x, y.y).normalized;
			if (s.ax.sqrMagnitude == 0f) s.ax = Vector2.right;
			if (s.ay.sqrMagnitude == 0f) s.ay = Vector2.up;
			s.h = new Vector2(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y)) * 0.5f;
			return s;
		}

		// how far a reaches into b; n pushes a out of b
		public static float Depth(Shape2D a, Shape2D b, out Vector2 n)
		{
			Vector2 t = a.c - b.c;
			Vector2[] axes = { a.ax, a.ay, b.ax, b.ay };
			float best = float.PositiveInfinity;
			n = Vector2.up;
			foreach (Vector2 L in axes)
			{
				float ra = a.h.x * Math.Abs(Vector2.Dot(a.ax, L)) + a.h.y * Math.Abs(Vector2.Dot(a.ay, L));
				float rb = b.h.x * Math.Abs(Vector2.Dot(b.ax, L)) + b.h.y * Math.Abs(Vector2.Dot(b.ay, L));
				float dist = Vector2.Dot(t, L);
				float overlap = ra + rb - Math.Abs(dist);
				if (overlap < best)
				{
					best = overlap;
					n = dist >= 0f ? L : -L;
				}
			}
			return best;
		}
	}

	public static class Physics2D
	{
		static readonly Vector2 gravity = new Vector2(0f, -9.81f);

		static Dictionary<long, Pair> s_contacts = new Dictionary<long, Pair>();

		struct Pair
		{
			public Collider2D a, b;
			public bool trigger;
		}

		static bool Live(Collider2D c) => c != null && c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy;

		static bool Dynamic(Rigidbody2D r) => r != null && r.bodyType == RigidbodyType2D.Dynamic;

		static bool CanTouch(Collider2D a, Collider2D b, Rigidbody2D ra, Rigidbody2D rb)
		{
			if (ReferenceEquals(a, b)) return false;
			if (ra == null && rb == null) return false;
			if (ra != null && ReferenceEquals(ra, rb)) return false;
			if ((ra != null && !ra.simulated) || (rb != null && !rb.simulated)) return false;
			// Reads the 3D Physics layer matrix and keeps no per-collider ignore list, whereas
			// Unity has a separate Physics2D layer matrix and Physics2D.IgnoreCollision.
			return !Physics.GetIgnoreLayerCollision(a.gameObject.layer & 31, b.gameObject.layer & 31);
		}

		internal static void Step(float dt)
		{
			var moved = new List<Rigidbody2D>();
			foreach (Rigidbody2D r in Object.FindObjectsOfType<Rigidbody2D>())
			{
				if (r == null || r.gameObject == null || !r.gameObject.activeInHierarchy) continue;
				Vector2 accel = r.m_accel, dv = r.m_dv;
				float wa = r.m_angAccel, dw = r.m_dw;
				r.m_accel = r.m_dv = Vector2.zero;
				r.m_angAccel = r.m_dw = 0f;
				if (r.bodyType == RigidbodyType2D.Static || !r.simulated) continue;
				Vector2 v = r.velocity;
				float w = r.angularVelocity;
				if (r.bodyType == RigidbodyType2D.Dynamic)
				{
					v += gravity * r.gravityScale * dt + accel * dt + dv;
					if (r.drag > 0f) v *= 1f / (1f + dt * r.drag);
					w += wa * dt + dw;
					if (r.angularDrag > 0f) w *= 1f / (1f + dt * r.angularDrag);
				}
				if ((r.constraints & RigidbodyConstraints2D.FreezePositionX) != 0) v.x = 0f;
				if ((r.constraints & RigidbodyConstraints2D.FreezePositionY) != 0) v.y = 0f;
				if ((r.constraints & RigidbodyConstraints2D.FreezeRotation) != 0) w = 0f;
				r.velocity = v;
				r.angularVelocity = w;
				Transform t = r.transform;
				if (v.sqrMagnitude > 0f) t.position = t.position + new Vector3(v.x, v.y, 0f) * dt;
				if (w != 0f) t.rotation = Quaternion.AngleAxis(w * dt, Vector3.forward) * t.rotation;
				if (r.bodyType == RigidbodyType2D.Dynamic) moved.Add(r);
			}

			var live = new List<Collider2D>();
			var bodies = new Dictionary<Collider2D, Rigidbody2D>();
			foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
			{
				if (!Live(c)) continue;
				live.Add(c);
				bodies[c] = c.attachedRigidbody;
			}
			if (live.Count == 0 && s_contacts.Count == 0) return;

			var shapes = new Dictionary<Collider2D, Shape2D>();
			foreach (Collider2D c in live) shapes[c] = c.WorldShape;

			// push dynamic bodies out of solid shapes
			foreach (Rigidbody2D r in moved)
			{
				foreach (Collider2D a in live)
				{
					if (a.isTrigger || !ReferenceEquals(bodies[a], r)) continue;
					foreach (Collider2D b in live)
					{
						if (b.isTrigger || !CanTouch(a, b, r, bodies[b])) continue;
						float depth = Shape2D.Depth(shapes[a], shapes[b], out Vector2 n);
						if (depth <= 0f) continue;
						Vector2 push = n * (Dynamic(bodies[b]) ? depth / 2f : depth);
						if ((r.constraints & RigidbodyConstraints2D.FreezePositionX) != 0) push.x = 0f;
						if ((r.constraints & RigidbodyConstraints2D.FreezePositionY) != 0) push.y = 0f;
						r.transform.position = r.transform.position + new Vector3(push.x, push.y, 0f);
						float vn = Vector2.Dot(r.velocity, n);
						if (vn < 0f) r.velocity = r.velocity - n * vn;
						foreach (Collider2D own in live)
							if (ReferenceEquals(bodies[own], r)) shapes[own] = own.WorldShape;
					}
				}
			}

			var now = new Dictionary<long, Pair>();
			var order = new List<long>();
			for (int i = 0; i < live.Count; i++)
			{
				Collider2D a = live[i];
				for (int j = i + 1; j < live.Count; j++)
				{
					Collider2D b = live[j];
					Rigidbody2D ra = bodies[a], rb = bodies[b];
					if (!CanTouch(a, b, ra, rb)) continue;
					bool trigger = a.isTrigger || b.isTrigger;
					if (!trigger && !Dynamic(ra) && !Dynamic(rb)) continue;
					float depth = Shape2D.Depth(shapes[a], shapes[b], out Vector2 _);
					if (trigger ? depth <= 0f : depth <= -0.01f) continue;
					long k = Physics.PairKey(a, b);
					now[k] = new Pair { a = a, b = b, trigger = trigger };
					order.Add(k);
				}
			}

			var before = s_contacts;
			s_contacts = now;
			foreach (long k in order)
			{
				Pair p = now[k];
				bool had = before.TryGetValue(k, out Pair old) && old.trigger == p.trigger;
				Send(p, had ? "Stay2D" : "Enter2D");
			}
			foreach (var kv in before)
			{
				if (now.ContainsKey(kv.Key)) continue;
				if (!Live(kv.Value.a) || !Live(kv.Value.b)) continue;
				Send(kv.Value, "Exit2D");
			}
		}

		static void Send(Pair p, string phase)
		{
			if (!Live(p.a) || !Live(p.b)) return;
			if (p.trigger)
			{
				Deliver(p.a, "OnTrigger" + phase, p.b);
				if (Live(p.a) && Live(p.b)) Deliver(p.b, "OnTrigger" + phase, p.a);
			}
			else
			{
				Deliver(p.a, "OnCollision" + phase, new Collision2D { m_Collider = p.b });
				if (Live(p.a) && Live(p.b)) Deliver(p.b, "OnCollision" + phase, new Collision2D { m_Collider = p.a });
			}
		}

		static void Deliver(Collider2D self, string message, object arg)
		{
			GameObject go = self.gameObject;
			go.SendMessage(message, arg);
			Rigidbody2D r = self.attachedRigidbody;
			if (r != null && r.gameObject != null && !ReferenceEquals(r.gameObject, go)) r.gameObject.SendMessage(message, arg);
		}

		// back to the engine's defaults (EngineHost.Reset)
		internal static void ResetState()
		{
			s_contacts = new Dictionary<long, Pair>();
		}
	}
}
