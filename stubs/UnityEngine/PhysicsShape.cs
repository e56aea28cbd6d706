// A stand-in for the game engine's API: the world-space shapes behind the stand-in's colliders (not an engine type).
// A shape is an oriented box, or a segment with a radius (a sphere when the segment is a point, else a capsule).
// Depth(a, b) gives how far a reaches into b (negative: how far apart) and the normal that pushes a out of b.
using System;

namespace UnityEngine
{
	internal struct PhysicsShape
	{
		public bool isBox;
		// box: centre, unit axes, half sizes
		public Vector3 c;
		public Vector3 ax, ay, az;
		public Vector3 h;
		// segment + radius
		public Vector3 p0, p1;
		public float r;

		static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));

		public static PhysicsShape FromBox(Transform t, Vector3 center, Vector3 size)
		{
			Quaternion rot = t.rotation;
			Vector3 s = t.lossyScale;
			PhysicsShape b = new PhysicsShape();
			b.isBox = true;
			b.c = t.TransformPoint(center);
			b.ax = rot * Vector3.right;
			b.ay = rot * Vector3.up;
			b.az = rot * Vector3.forward;
			b.h = Abs(Vector3.Scale(size, s)) * 0.5f;
			return b;
		}

		public static PhysicsShape FromCapsule(Transform t, Vector3 center, float radius, float height, int direction)
		{
			Vector3 s = Abs(t.lossyScale);
			Quaternion rot = t.rotation;
			Vector3 axis = direction == 0 ? Vector3.right : (direction == 2 ? Vector3.forward : Vector3.up);
			float along = direction == 0 ? s.x : (direction == 2 ? s.z : s.y);
			float across = direction == 0 ? Math.Max(s.y, s.z) : (direction == 2 ? Math.Max(s.x, s.y) : Math.Max(s.x, s.z));
			PhysicsShape c = new PhysicsShape();
			c.r = Math.Abs(radius) * across;
			float half = Math.Max(0f, Math.Abs(height) * along / 2f - c.r);
			Vector3 mid = t.TransformPoint(center);
			Vector3 w = rot * axis;
			c.p0 = mid - w * half;
			c.p1 = mid + w * half;
			c.c = mid;
			return c;
		}

		public Bounds Box
		{
			get
			{
				if (isBox)
				{
					Vector3 e = Abs(ax) * h.x + Abs(ay) * h.y + Abs(az) * h.z;
					return new Bounds(c, e * 2f);
				}
				Bounds b = new Bounds(p0, Vector3.zero);
				b.Encapsulate(p1);
				b.Expand(r * 2f);
				return b;
			}
		}

		Vector3 ToLocal(Vector3 p)
		{
			Vector3 d = p - c;
			return new Vector3(Vector3.Dot(d, ax), Vector3.Dot(d, ay), Vector3.Dot(d, az));
		}

		Vector3 FromLocal(Vector3 l) => c + ax * l.x + ay * l.y + az * l.z;

		public Vector3 ClosestPoint(Vector3 p)
		{
			if (isBox)
			{
				Vector3 l = ToLocal(p);
				l = new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
				return FromLocal(l);
			}
			Vector3 q = ClosestOnSegment(p0, p1, p);
			Vector3 d = p - q;
			float m = d.magnitude;
			if (m <= r) return p;
			return q + d / m * r;
		}

		public bool Contains(Vector3 p)
		{
			if (isBox)
			{
				Vector3 l = ToLocal(p);
				return Math.Abs(l.x) <= h.x && Math.Abs(l.y) <= h.y && Math.Abs(l.z) <= h.z;
			}
			return (p - ClosestOnSegment(p0, p1, p)).sqrMagnitude <= r * r;
		}

		static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
		{
			Vector3 ab = b - a;
			float len = Vector3.Dot(ab, ab);
			if (len < 1e-12f) return a;
			float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
			return a + ab * t;
		}

		// closest points of two segments (Ericson, Real-Time Collision Detection 5.1.9)
		static void ClosestSegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
		{
			Vector3 d1 = q1 - p1, d2 = q2 - p2, rr = p1 - p2;
			float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, rr);
			float s, t;
			if (a <= 1e-12f && e <= 1e-12f) { c1 = p1; c2 = p2; return; }
			if (a <= 1e-12f)
			{
				s = 0f;
				t = Mathf.Clamp01(f / e);
			}
			else
			{
				float cc = Vector3.Dot(d1, rr);
				if (e <= 1e-12f)
				{
					t = 0f;
					s = Mathf.Clamp01(-cc / a);
				}
				else
				{
					float b = Vector3.Dot(d1, d2);
					float denom = a * e - b * b;
					s = denom != 0f ? Mathf.Clamp01((b * f - cc * e) / denom) : 0f;
					t = (b * s + f) / e;
					if (t < 0f) { t = 0f; s = Mathf.Clamp01(-cc / a); }
					else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - cc) / a); }
				}
			}
			c1 = p1 + d1 * s;
			c2 = p2 + d2 * t;
		}

		// how far a reaches into b; n pushes a out of b
		public static float Depth(PhysicsShape a, PhysicsShape b, out Vector3 n)
		{
			if (!a.isBox && !b.isBox)
			{
				ClosestSegmentSegment(a.p0, a.p1, b.p0, b.p1, out Vector3 ca, out Vector3 cb);
				Vector3 d = ca - cb;
				float m = d.magnitude;
				n = m > 1e-6f ? d / m : Vector3.up;
				return a.r + b.r - m;
			}
			if (!a.isBox && b.isBox) return SegmentBox(a, b, out n);
			if (a.isBox && !b.isBox)
			{
				float dd = SegmentBox(b, a, out Vector3 nn);
				n = -nn;
				return dd;
			}
			return BoxBox(a, b, out n);
		}

		static float DistToBox(PhysicsShape box, Vector3 p) => (box.ClosestPoint(p) - p).magnitude;

		static float SegmentBox(PhysicsShape s, PhysicsShape box, out Vector3 n)
		{
			// the segment point nearest the box (the distance along a segment to a box is convex)
			float lo = 0f, hi = 1f;
			Vector3 seg = s.p1 - s.p0;
			if (seg.sqrMagnitude > 1e-12f)
			{
				for (int i = 0; i < 60; i++)
				{
					float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
					if (DistToBox(box, s.p0 + seg * m1) <= DistToBox(box, s.p0 + seg * m2)) hi = m2;
					else lo = m1;
				}
			}
			Vector3 p = s.p0 + seg * ((lo + hi) / 2f);
			Vector3 q = box.ClosestPoint(p);
			Vector3 d = p - q;
			float dist = d.magnitude;
			if (dist > 1e-6f)
			{
				n = d / dist;
				return s.r - dist;
			}
			// the segment reaches inside: push out through the nearest face, far enough to clear the whole segment
			Vector3 l = box.ToLocal(p);
			Vector3 l0 = box.ToLocal(s.p0), l1 = box.ToLocal(s.p1);
			float best = float.PositiveInfinity;
			n = box.ay;
			for (int i = 0; i < 3; i++)
			{
				Vector3 axis = i == 0 ? box.ax : (i == 1 ? box.ay : box.az);
				for (int sign = -1; sign <= 1; sign += 2)
				{
					// how far the segment's deepest end is behind this face
					float face = box.h[i];
					float reach = Math.Max(-sign * l0[i], -sign * l1[i]);
					float pen = face + reach;
					if (pen < best)
					{
						best = pen;
						n = axis * sign;
					}
				}
			}
			return best + s.r;
		}

		static float BoxBox(PhysicsShape a, PhysicsShape b, out Vector3 n)
		{
			Vector3 t = a.c - b.c;
			Vector3[] A = { a.ax, a.ay, a.az };
			Vector3[] B = { b.ax, b.ay, b.az };
			float best = float.PositiveInfinity;
			n = Vector3.up;
			// face axes first; an edge axis wins only when clearly shallower
			for (int k = 0; k < 15; k++)
			{
				Vector3 L;
				if (k < 3) L = A[k];
				else if (k < 6) L = B[k - 3];
				else
				{
					L = Vector3.Cross(A[(k - 6) / 3], B[(k - 6) % 3]);
					float m = L.magnitude;
					if (m < 1e-5f) continue;
					L /= m;
				}
				float ra = a.h.x * Math.Abs(Vector3.Dot(a.ax, L)) + a.h.y * Math.Abs(Vector3.Dot(a.ay, L)) + a.h.z * Math.Abs(Vector3.Dot(a.az, L));
				float rb = b.h.x * Math.Abs(Vector3.Dot(b.ax, L)) + b.h.y * Math.Abs(Vector3.Dot(b.ay, L)) + b.h.z * Math.Abs(Vector3.Dot(b.az, L));
				float dist = Vector3.Dot(t, L);
				float overlap = ra + rb - Math.Abs(dist);
				float score = k < 6 ? overlap : overlap + 1e-3f;
				if (score < best)
				{
					best = score;
					n = dist >= 0f ? L : -L;
				}
			}
			return best;
		}

		// first hit of a ray from outside the shape; false when the ray starts inside or misses
		public bool Raycast(Vector3 origin, Vector3 dir, out float t, out Vector3 normal)
		{
			t = 0f;
			normal = Vector3.zero;
			if (Contains(origin)) return false;
			if (isBox)
			{
				Vector3 o = ToLocal(origin);
				Vector3 d = new Vector3(Vector3.Dot(dir, ax), Vector3.Dot(dir, ay), Vector3.Dot(dir, az));
				float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
				int axis = -1;
				float sign = 0f;
				for (int i = 0; i < 3; i++)
				{
					if (Math.Abs(d[i]) < 1e-12f)
					{
						if (o[i] < -h[i] || o[i] > h[i]) return false;
						continue;
					}
					float t1 = (-h[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i];
					float s = -1f;
					if (t1 > t2) { float tt = t1; t1 = t2; t2 = tt; s = 1f; }
					if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
					tmax = Math.Min(tmax, t2);
				}
				if (axis < 0 || tmax < tmin || tmin < 0f) return false;
				t = tmin;
				normal = (axis == 0 ? ax : (axis == 1 ? ay : az)) * sign;
				return true;
			}
			float best = float.PositiveInfinity;
			if (SphereHit(origin, dir, p0, r, out float ts)) best = ts;
			if (SphereHit(origin, dir, p1, r, out ts) && ts < best) best = ts;
			Vector3 ba = p1 - p0;
			float baba = Vector3.Dot(ba, ba);
			if (baba > 1e-12f)
			{
				Vector3 oa = origin - p0;
				float bard = Vector3.Dot(ba, dir), baoa = Vector3.Dot(ba, oa), rdoa = Vector3.Dot(dir, oa), oaoa = Vector3.Dot(oa, oa);
				float a = baba - bard * bard;
				if (a > 1e-12f)
				{
					float b = baba * rdoa - baoa * bard;
					float c = baba * oaoa - baoa * baoa - r * r * baba;
					float hh = b * b - a * c;
					if (hh >= 0f)
					{
						float tc = (-b - (float)Math.Sqrt(hh)) / a;
						float y = baoa + tc * bard;
						if (tc >= 0f && y > 0f && y < baba && tc < best) best = tc;
					}
				}
			}
			if (float.IsPositiveInfinity(best)) return false;
			t = best;
			Vector3 hit = origin + dir * t;
			Vector3 axisPoint = ClosestOnSegment(p0, p1, hit);
			normal = (hit - axisPoint).normalized;
			return true;
		}

		static bool SphereHit(Vector3 origin, Vector3 dir, Vector3 center, float radius, out float t)
		{
			Vector3 oc = origin - center;
			float b = Vector3.Dot(oc, dir);
			float c = Vector3.Dot(oc, oc) - radius * radius;
			float h = b * b - c;
			t = 0f;
			if (h < 0f) return false;
			t = -b - (float)Math.Sqrt(h);
			return t >= 0f;
		}
	}
}
