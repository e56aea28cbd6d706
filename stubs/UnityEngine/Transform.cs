// A stand-in for the game engine's API (UnityEngine.Transform): the object hierarchy and the position,
// rotation and scale of an object, local to its parent and in the world (parent matrix * TRS).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		internal Vector3 m_localPosition;
		internal Quaternion m_localRotation = new Quaternion(0f, 0f, 0f, 1f);
		internal Vector3 m_localScale = new Vector3(1f, 1f, 1f);
		// the Euler angles last set, kept while the rotation is unchanged so reads give them back exactly
		internal Vector3? m_eulerHint;

		internal Transform() { }

		// ---- hierarchy ----

		public Transform parent
		{
			get => m_parent;
			set => SetParent(value, true);
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == m_parent) return;
			for (Transform a = p; a != null; a = a.m_parent)
				if (a == this) return; // would make a loop
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			GameObject g = m_gameObject;
			bool was = g.IsLive;
			if (m_parent != null) m_parent.m_children.Remove(this);
			m_parent = p;
			if (p != null) p.m_children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = p != null ? p.lossyScale : new Vector3(1f, 1f, 1f);
				m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			bool now = g.IsLive;
			if (!was && now) EngineHost.Activate(g);
			else if (was && !now) EngineHost.Deactivate(g);
		}

		static float Div(float a, float b) => b == 0f ? a : a / b;

		public int childCount => m_children.Count;

		public Transform GetChild(int index) => m_children[index];

		// a child by name, or a path of names "a/b"
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				Transform found = null;
				foreach (Transform c in t.m_children)
					if (c.m_gameObject.name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}

		// ---- local values ----

		public Vector3 localPosition
		{
			get => m_localPosition;
			set => m_localPosition = value;
		}

		public Quaternion localRotation
		{
			get => m_localRotation;
			set { m_localRotation = value; m_eulerHint = null; }
		}

		public Vector3 localScale
		{
			get => m_localScale;
			set => m_localScale = value;
		}

		public Vector3 localEulerAngles
		{
			get => m_eulerHint ?? m_localRotation.eulerAngles;
			set
			{
				m_localRotation = Quaternion.Euler(value);
				m_eulerHint = new Vector3(Wrap(value.x), Wrap(value.y), Wrap(value.z));
			}
		}

		static float Wrap(float deg)
		{
			deg %= 360f;
			if (deg < 0f) deg += 360f;
			if (deg >= 360f) deg -= 360f;
			return deg;
		}

		// ---- world values ----

		public Vector3 position
		{
			get => m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
			set => m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
			set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
		}

		public Vector3 eulerAngles
		{
			get => m_parent == null ? localEulerAngles : rotation.eulerAngles;
			set
			{
				if (m_parent == null) localEulerAngles = value;
				else rotation = Quaternion.Euler(value);
			}
		}

		// the world scale, ignoring skew from rotated parents
		public Vector3 lossyScale
		{
			get
			{
				if (m_parent == null) return m_localScale;
				Vector3 p = m_parent.lossyScale;
				return new Vector3(p.x * m_localScale.x, p.y * m_localScale.y, p.z * m_localScale.z);
			}
		}

		public Vector3 forward => rotation * new Vector3(0f, 0f, 1f);
		public Vector3 right => rotation * new Vector3(1f, 0f, 0f);

		// local point -> world: scale, rotate, move, then the same for each parent
		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = m_localRotation * new Vector3(p.x * m_localScale.x, p.y * m_localScale.y, p.z * m_localScale.z) + m_localPosition;
			return m_parent == null ? v : m_parent.TransformPoint(v);
		}

		// world point -> local (a zero scale maps to 0 on that axis)
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 v = (m_parent == null ? p : m_parent.InverseTransformPoint(p)) - m_localPosition;
			v = Quaternion.Inverse(m_localRotation) * v;
			return new Vector3(Div0(v.x, m_localScale.x), Div0(v.y, m_localScale.y), Div0(v.z, m_localScale.z));
		}

		static float Div0(float a, float b) => b == 0f ? 0f : a / b;

		// turns by Euler angles about the object's own axes
		public void Rotate(Vector3 eulers) => localRotation = m_localRotation * Quaternion.Euler(eulers);
		public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle));

		// points forward at the target, keeping up towards world up
		public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, new Vector3(0f, 1f, 0f));

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude < 1e-12f) return;
			rotation = Quaternion.LookRotation(dir, worldUp);
		}
	}
}
