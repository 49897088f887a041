// Stand-in for Unity (UnityEngine): Camera with its projections, and the colliders GTouch raycasts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Camera : Behaviour
	{
		float? m_Aspect;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5;
		public float fieldOfView { get; set; } = 60;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000;
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; }
		public bool useOcclusionCulling { get; set; } = true;

		public static Camera main { get { return all().FirstOrDefault(c => c.tag == "MainCamera"); } }
		public static Camera[] allCameras { get { return all().ToArray(); } }
		static IEnumerable<Camera> all()
		{
			return Engine.allObjects.ToArray().Where(g => g.activeInHierarchy).SelectMany(g => g.m_Components.OfType<Camera>()).Where(c => c.enabled && !c.m_Destroyed);
		}

		public Rect pixelRect
		{
			get
			{
				Rect r = rect;
				float x = Mathf.Clamp01(r.x), y = Mathf.Clamp01(r.y);
				float w = Mathf.Clamp01(r.x + r.width) - x, h = Mathf.Clamp01(r.y + r.height) - y;
				return new Rect(x * Screen.width, y * Screen.height, w * Screen.width, h * Screen.height);
			}
		}
		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }
		public float aspect
		{
			// Once set, the aspect stays fixed; Unity's ResetAspect, which returns it to the rect
			// ratio, is not offered here.
			get { return m_Aspect ?? (pixelRect.height == 0 ? 1 : pixelRect.width / pixelRect.height); }
			set { m_Aspect = value; }
		}

		Vector2 halfExtents(float z)
		{
			float h = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
			return new Vector2(h * aspect, h);
		}

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			Vector2 e = halfExtents(v.z);
			return new Vector3(e.x == 0 ? 0.5f : v.x / e.x * 0.5f + 0.5f, e.y == 0 ? 0.5f : v.y / e.y * 0.5f + 0.5f, v.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 vp)
		{
			Vector2 e = halfExtents(vp.z);
			Vector3 local = new Vector3((vp.x - 0.5f) * 2 * e.x, (vp.y - 0.5f) * 2 * e.y, vp.z);
			return transform.position + transform.rotation * local;
		}
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 vp = WorldToViewportPoint(p);
			Rect r = pixelRect;
			return new Vector3(r.x + vp.x * r.width, r.y + vp.y * r.height, vp.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 s)
		{
			Rect r = pixelRect;
			return ViewportToWorldPoint(new Vector3(r.width == 0 ? 0 : (s.x - r.x) / r.width, r.height == 0 ? 0 : (s.y - r.y) / r.height, s.z));
		}
		public Vector3 ScreenToViewportPoint(Vector3 s)
		{
			Rect r = pixelRect;
			return new Vector3((s.x - r.x) / r.width, (s.y - r.y) / r.height, s.z);
		}
		public Ray ScreenPointToRay(Vector3 s)
		{
			Vector3 origin = ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane));
			return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		/// <summary>
		/// Misses every ray here, while Unity tests the collider's own shape; only BoxCollider
		/// overrides it.
		/// </summary>
		public virtual bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = new RaycastHit(); return false; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		public override Bounds bounds
		{
			get
			{
				Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
					Vector3 w = transform.TransformPoint(corner);
					min = new Vector3(Math.Min(min.x, w.x), Math.Min(min.y, w.y), Math.Min(min.z, w.z));
					max = new Vector3(Math.Max(max.x, w.x), Math.Max(max.y, w.y), Math.Max(max.z, w.z));
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}

		public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			if (!enabled || !gameObject.activeInHierarchy) return false;
			Vector3 o = transform.InverseTransformPoint(ray.origin), d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
			Vector3 lo = center - size * 0.5f, hi = center + size * 0.5f;
			float tMin = float.MinValue, tMax = float.MaxValue;
			float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, los = { lo.x, lo.y, lo.z }, his = { hi.x, hi.y, hi.z };
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(ds[i]) < 1e-9f)
				{
					if (os[i] < los[i] || os[i] > his[i]) return false;
					continue;
				}
				float t1 = (los[i] - os[i]) / ds[i], t2 = (his[i] - os[i]) / ds[i];
				tMin = Math.Max(tMin, Math.Min(t1, t2));
				tMax = Math.Min(tMax, Math.Max(t1, t2));
			}
			if (tMax < tMin || tMax < 0) return false;
			float t = Math.Max(tMin, 0);
			if (t > maxDistance) return false;
			hitInfo = new RaycastHit { point = ray.GetPoint(t), distance = t };
			return true;
		}
	}

	/// <summary>
	/// Keeps radius only, so rays always miss and bounds is a point at the position, unlike Unity's
	/// sphere.
	/// </summary>
	public class SphereCollider : Collider
	{
		public float radius { get; set; } = 0.5f;
	}

	public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

	// moves without obstacles; grounded when it moved down onto y <= 0
	public class CharacterController : Collider
	{
		public bool isGrounded { get; private set; }
		public CollisionFlags Move(Vector3 motion)
		{
			Vector3 p = transform.position + motion;
			isGrounded = motion.y < 0 && p.y <= 0;
			if (isGrounded) p.y = 0;
			transform.position = p;
			return isGrounded ? CollisionFlags.Below : CollisionFlags.None;
		}
	}

	public struct ContactPoint
	{
		public Vector3 normal { get; set; }
		public Vector3 point { get; set; }
	}

	public class Collision
	{
		/// <summary>
		/// Always empty here; Unity fills it with the collision's contact points.
		/// </summary>
		public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
	}
}
