// A stand-in for the game engine's API (UnityEngine.Physics): plain shape tests, no physics engine.
// Raycast/RaycastAll/OverlapSphere/OverlapBox test the colliders of active objects (boxes, spheres, capsules;
// a ray that starts inside a shape does not hit it; triggers are hit unless asked not to, as in the engine).
// Step(dt), which the frame loop calls on each fixed step:
//  1. moves every active non-kinematic Rigidbody: velocity += gravity (useGravity) and the forces added since the
//     last step, drag, constraints; position += velocity x dt, rotation by angularVelocity;
//  2. pushes each moved body's solid colliders out of the solid colliders they sink into and takes away the
//     velocity into the surface (so bodies rest on floors);
//  3. finds the overlapping collider pairs (one of them with a Rigidbody; not ignored; not of the same body) and
//     sends OnTriggerEnter/Stay/Exit(Collider) when one is a trigger (no game script takes the 3D collision
//     messages), through GameObject.SendMessage to the collider's object and to its body's object, pairs being
//     tracked across steps. Then the same for the 2D kinds (Physics2D), with OnCollision*2D as well.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;

		static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		static readonly HashSet<long> s_ignored = new HashSet<long>();
		static readonly bool[,] s_ignoredLayers = new bool[32, 32];
		static Dictionary<long, ContactState> s_contacts = new Dictionary<long, ContactState>();

		struct ContactState
		{
			public Collider a, b;
		}

		internal static long PairKey(Object a, Object b)
		{
			int x = a.GetInstanceID(), y = b.GetInstanceID();
			if (x > y) { int t = x; x = y; y = t; }
			return ((long)x << 32) | (uint)y;
		}

		public static void IgnoreCollision(Collider collider1, Collider collider2) => IgnoreCollision(collider1, collider2, true);

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
		{
			if (collider1 == null || collider2 == null) return;
			long k = PairKey(collider1, collider2);
			if (ignore) s_ignored.Add(k);
			else s_ignored.Remove(k);
		}

		public static void IgnoreLayerCollision(int layer1, int layer2) => IgnoreLayerCollision(layer1, layer2, true);

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
		{
			s_ignoredLayers[layer1, layer2] = ignore;
			s_ignoredLayers[layer2, layer1] = ignore;
		}

		public static bool GetIgnoreLayerCollision(int layer1, int layer2) => s_ignoredLayers[layer1, layer2];

		// ---- queries ----

		static bool Live(Collider c) => c != null && c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy;

		static bool Accepts(Collider c, int layerMask, QueryTriggerInteraction q)
		{
			if (!Live(c)) return false;
			if ((layerMask & (1 << c.gameObject.layer)) == 0) return false;
			return !(c.isTrigger && q == QueryTriggerInteraction.Ignore);
		}

		static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q)
		{
			var hits = new List<RaycastHit>();
			Vector3 dir = direction.normalized;
			if (dir.sqrMagnitude == 0f) return hits;
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				if (!Accepts(c, layerMask, q)) continue;
				if (!c.WorldShape.Raycast(origin, dir, out float t, out Vector3 n) || t > maxDistance) continue;
				RaycastHit hit = new RaycastHit();
				hit.m_Collider = c;
				hit.m_Distance = t;
				hit.m_Point = origin + dir * t;
				hit.m_Normal = n;
				hits.Add(hit);
			}
			return hits;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (RaycastHit h in Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction))
			{
				if (!found || h.m_Distance < hitInfo.m_Distance)
				{
					hitInfo = h;
					found = true;
				}
			}
			return found;
		}

		// ---- simulation ----

		static bool CanTouch(Collider a, Collider b, Rigidbody ra, Rigidbody rb)
		{
			if (ReferenceEquals(a, b)) return false;
			if (ra != null && ReferenceEquals(ra, rb)) return false;
			if (ra == null && rb == null) return false;
			if (ra != null && !ra.detectCollisions) return false;
			if (rb != null && !rb.detectCollisions) return false;
			if (s_ignored.Contains(PairKey(a, b))) return false;
			int la = a.gameObject.layer, lb = b.gameObject.layer;
			if (la >= 0 && la < 32 && lb >= 0 && lb < 32 && s_ignoredLayers[la, lb]) return false;
			return true;
		}

		static bool Moving(Rigidbody r) => r != null && !r.isKinematic;

		static Vector3 Freeze(Vector3 v, RigidbodyConstraints c, RigidbodyConstraints fx, RigidbodyConstraints fy, RigidbodyConstraints fz)
		{
			if ((c & fx) != 0) v.x = 0f;
			if ((c & fy) != 0) v.y = 0f;
			if ((c & fz) != 0) v.z = 0f;
			return v;
		}

		internal static void Step(float dt)
		{
			Rigidbody[] bodies = Object.FindObjectsOfType<Rigidbody>();
			var moved = new List<Rigidbody>();
			foreach (Rigidbody r in bodies)
			{
				if (r == null || r.gameObject == null || !r.gameObject.activeInHierarchy) continue;
				Vector3 accel = r.m_accel, dv = r.m_dv, wa = r.m_angAccel, dw = r.m_dw;
				r.m_accel = r.m_dv = r.m_angAccel = r.m_dw = Vector3.zero;
				if (r.isKinematic) continue;
				Vector3 v = r.velocity;
				if (r.useGravity) v += gravity * dt;
				v += accel * dt + dv;
				if (r.drag > 0f) v *= 1f / (1f + dt * r.drag);
				v = Freeze(v, r.constraints, RigidbodyConstraints.FreezePositionX, RigidbodyConstraints.FreezePositionY, RigidbodyConstraints.FreezePositionZ);
				Vector3 w = r.angularVelocity + wa * dt + dw;
				if (r.angularDrag > 0f) w *= 1f / (1f + dt * r.angularDrag);
				w = Freeze(w, r.constraints, RigidbodyConstraints.FreezeRotationX, RigidbodyConstraints.FreezeRotationY, RigidbodyConstraints.FreezeRotationZ);
				if (w.magnitude > r.maxAngularVelocity) w = w.normalized * r.maxAngularVelocity;
				r.velocity = v;
				r.angularVelocity = w;
				Transform t = r.transform;
				if (v.sqrMagnitude > 0f) t.position = t.position + v * dt;
				float angle = w.magnitude * dt * Mathf.Rad2Deg;
				if (angle > 0f) t.rotation = Quaternion.AngleAxis(angle, w) * t.rotation;
				moved.Add(r);
			}

			Collider[] all = Object.FindObjectsOfType<Collider>();
			var live = new List<Collider>();
			var liveBodies = new Dictionary<Collider, Rigidbody>();
			foreach (Collider c in all)
			{
				if (!Live(c)) continue;
				live.Add(c);
				liveBodies[c] = c.attachedRigidbody;
			}

			Resolve(moved, live, liveBodies);
			Contacts(live, liveBodies);
			Physics2D.Step(dt);
		}

		// pushes moving bodies out of the solid shapes they sink into
		static void Resolve(List<Rigidbody> moved, List<Collider> live, Dictionary<Collider, Rigidbody> bodies)
		{
			if (moved.Count == 0) return;
			var shapes = new Dictionary<Collider, PhysicsShape>();
			foreach (Collider c in live) shapes[c] = c.WorldShape;
			for (int pass = 0; pass < 2; pass++)
			{
				foreach (Rigidbody r in moved)
				{
					if (r == null || r.gameObject == null) continue;
					foreach (Collider a in live)
					{
						if (a.isTrigger || !ReferenceEquals(bodies[a], r)) continue;
						foreach (Collider b in live)
						{
							if (b.isTrigger) continue;
							Rigidbody rb = bodies[b];
							if (!CanTouch(a, b, r, rb)) continue;
							PhysicsShape sa = shapes[a], sb = shapes[b];
							if (!sa.Box.Intersects(sb.Box)) continue;
							float depth = PhysicsShape.Depth(sa, sb, out Vector3 n);
							if (depth <= 0f) continue;
							Vector3 push = n * (Moving(rb) ? depth / 2f : depth);
							push = Freeze(push, r.constraints, RigidbodyConstraints.FreezePositionX, RigidbodyConstraints.FreezePositionY, RigidbodyConstraints.FreezePositionZ);
							r.transform.position = r.transform.position + push;
							float vn = Vector3.Dot(r.velocity, n);
							if (vn < 0f) r.velocity = r.velocity - n * vn;
							foreach (Collider own in live)
								if (ReferenceEquals(bodies[own], r)) shapes[own] = own.WorldShape;
						}
					}
				}
			}
		}

		static void Contacts(List<Collider> live, Dictionary<Collider, Rigidbody> bodies)
		{
			var now = new Dictionary<long, ContactState>();
			var order = new List<long>();
			var shapes = new Dictionary<Collider, PhysicsShape>();
			var boxes = new Dictionary<Collider, Bounds>();
			var withBody = new List<Collider>();
			var rank = new Dictionary<Collider, int>();
			foreach (Collider c in live)
			{
				PhysicsShape s = c.WorldShape;
				shapes[c] = s;
				boxes[c] = s.Box;
				if (bodies[c] != null)
				{
					rank[c] = withBody.Count;
					withBody.Add(c);
				}
			}
			for (int i = 0; i < withBody.Count; i++)
			{
				Collider a = withBody[i];
				Rigidbody ra = bodies[a];
				foreach (Collider b in live)
				{
					// a pair of two bodies is taken once, from its first collider
					if (rank.TryGetValue(b, out int rb2) && rb2 <= i) continue;
					Rigidbody rb = bodies[b];
					if (!CanTouch(a, b, ra, rb)) continue;
					if (!a.isTrigger && !b.isTrigger) continue;
					if (!boxes[a].Intersects(boxes[b])) continue;
					if (PhysicsShape.Depth(shapes[a], shapes[b], out Vector3 _) <= 0f) continue;
					long k = PairKey(a, b);
					now[k] = new ContactState { a = a, b = b };
					order.Add(k);
				}
			}

			var before = s_contacts;
			s_contacts = now;
			foreach (long k in order)
			{
				ContactState st = now[k];
				Send(st, before.ContainsKey(k) ? "Stay" : "Enter");
			}
			foreach (var kv in before)
			{
				if (now.ContainsKey(kv.Key)) continue;
				ContactState st = kv.Value;
				// a destroyed or switched-off collider leaves without a message, as in the engine
				if (!Live(st.a) || !Live(st.b)) continue;
				Send(st, "Exit");
			}
		}

		static void Send(ContactState st, string phase)
		{
			if (!Live(st.a) || !Live(st.b)) return;
			Deliver(st.a, "OnTrigger" + phase, st.b);
			if (Live(st.a) && Live(st.b)) Deliver(st.b, "OnTrigger" + phase, st.a);
		}

		// to the collider's object, and to its body's object when that is another one
		static void Deliver(Collider self, string message, object arg)
		{
			GameObject go = self.gameObject;
			go.SendMessage(message, arg);
			Rigidbody r = self.attachedRigidbody;
			if (r != null && r.gameObject != null && !ReferenceEquals(r.gameObject, go)) r.gameObject.SendMessage(message, arg);
		}

		// back to the engine's defaults (EngineHost.Reset)
		internal static void ResetState()
		{
			s_ignored.Clear();
			Array.Clear(s_ignoredLayers, 0, s_ignoredLayers.Length);
			s_contacts = new Dictionary<long, ContactState>();
		}
	}
}
