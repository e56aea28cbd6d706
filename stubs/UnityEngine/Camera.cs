// A stand-in for the game engine's API (UnityEngine.Camera): no rendering; the world/viewport/screen conversions use
// a plain perspective (or orthographic) projection from the camera's transform, looking along its forward (+Z) axis,
// over the camera's rect of the screen (or of its target texture). Camera.main is the first enabled camera on an
// active object tagged "MainCamera".
using System;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Depth = 3
	}

	[Flags]
	public enum DepthTextureMode
	{
		None = 0,
		Depth = 1
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float depth;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture;
		public DepthTextureMode depthTextureMode = DepthTextureMode.None;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public int cullingMask = -1;

		public static Camera main
		{
			get
			{
				foreach (Camera cam in Object.FindObjectsOfType<Camera>())
				{
					if (cam.enabled && cam.gameObject.activeInHierarchy && cam.gameObject.CompareTag("MainCamera")) return cam;
				}
				return null;
			}
		}

		int TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
		int TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;

		public Rect pixelRect
		{
			get
			{
				float x0 = Mathf.Clamp01(rect.xMin), y0 = Mathf.Clamp01(rect.yMin);
				float x1 = Mathf.Clamp01(rect.xMax), y1 = Mathf.Clamp01(rect.yMax);
				return new Rect(x0 * TargetWidth, y0 * TargetHeight, (x1 - x0) * TargetWidth, (y1 - y0) * TargetHeight);
			}
			set
			{
				rect = new Rect(value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight);
			}
		}

		float m_aspect = -1f;

		public float aspect
		{
			get
			{
				if (m_aspect > 0f) return m_aspect;
				Rect p = pixelRect;
				return p.height > 0f ? p.width / p.height : 1f;
			}
			set { m_aspect = value; }
		}

		// world point -> camera space (x right, y up, z forward)
		Vector3 ToCamera(Vector3 world)
		{
			return Quaternion.Inverse(transform.rotation) * (world - transform.position);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 c = ToCamera(position);
			float hh = orthographic ? orthographicSize : c.z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
			float hw = hh * aspect;
			float vx = hw == 0f ? 0.5f : 0.5f + c.x / hw * 0.5f;
			float vy = hh == 0f ? 0.5f : 0.5f + c.y / hh * 0.5f;
			return new Vector3(vx, vy, c.z);
		}

		// true when some part of the box lies inside the view (between the clip planes, within the viewport)
		internal bool Sees(Bounds b)
		{
			Vector3 lo = b.min, hi = b.max;
			float minX = float.PositiveInfinity, minY = float.PositiveInfinity, maxX = float.NegativeInfinity, maxY = float.NegativeInfinity;
			float minZ = float.PositiveInfinity, maxZ = float.NegativeInfinity;
			bool anyFront = false;
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z);
				Vector3 c = ToCamera(corner);
				minZ = Math.Min(minZ, c.z);
				maxZ = Math.Max(maxZ, c.z);
				if (c.z <= 0f && !orthographic) continue;
				anyFront = true;
				Vector3 v = WorldToViewportPoint(corner);
				minX = Math.Min(minX, v.x); maxX = Math.Max(maxX, v.x);
				minY = Math.Min(minY, v.y); maxY = Math.Max(maxY, v.y);
			}
			if (maxZ < nearClipPlane || minZ > farClipPlane) return false;
			if (!anyFront) return false;
			if (minZ <= 0f && !orthographic) return true;
			return maxX >= 0f && minX <= 1f && maxY >= 0f && minY <= 1f;
		}
	}
}
