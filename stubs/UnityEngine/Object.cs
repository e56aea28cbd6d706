// A stand-in for the game engine's API (UnityEngine.Object): the base of every engine object and asset.
// Destroyed objects compare equal to null and print "null", as in the engine; Instantiate makes a deep
// copy of an object tree (see EngineHost.Clone); Destroy takes effect at the end of the frame or after a delay.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextId = 1;

		string m_name = string.Empty;
		internal bool m_destroyed;
		internal int m_id = s_nextId++;

		public virtual string name
		{
			get => m_name;
			set => m_name = value;
		}

		public int GetInstanceID() => m_id;

		public override string ToString() => m_destroyed ? "null" : name + " (" + GetType().FullName + ")";

		public override bool Equals(object other) => other is Object o ? this == o : (other == null && !IsAlive(this));
		public override int GetHashCode() => m_id;

		static bool IsAlive(Object o) => (object)o != null && !o.m_destroyed;

		public static bool operator ==(Object x, Object y)
		{
			bool xa = IsAlive(x), ya = IsAlive(y);
			if (!xa || !ya) return xa == ya;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) => !(x == y);

		public static implicit operator bool(Object exists) => IsAlive(exists);

		// a copy of an asset (Material, Sprite, ...) that is not part of an object tree
		internal virtual Object CloneAsset()
		{
			var copy = (Object)MemberwiseClone();
			copy.m_destroyed = false;
			copy.m_id = s_nextId++;
			return copy;
		}

		public static Object Instantiate(Object original) => EngineHost.Instantiate(original, null, false, null, null);
		public static Object Instantiate(Object original, Transform parent) => EngineHost.Instantiate(original, parent, false, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => EngineHost.Instantiate(original, null, true, position, rotation);
		public static T Instantiate<T>(T original) where T : Object => (T)EngineHost.Instantiate(original, null, false, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)EngineHost.Instantiate(original, null, true, position, rotation);

		// destroyed at the end of the current frame
		public static void Destroy(Object obj) => Destroy(obj, 0f);

		// destroyed at the end of the first frame at least t (scaled) seconds from now
		public static void Destroy(Object obj, float t) => EngineHost.ScheduleDestroy(obj, t);

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in EngineHost.FindAll(type)) return o;
			return null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var list = new List<T>();
			foreach (Object o in EngineHost.FindAll(typeof(T))) list.Add((T)o);
			return list.ToArray();
		}
	}
}
