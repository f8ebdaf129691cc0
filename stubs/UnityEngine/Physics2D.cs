// Stands in for the Unity engine: UnityEngine.Physics2D. No simulation; a ray is tested against the enabled
// 2D colliders of active objects (the shapes' bounds, a circle as a circle at the ray's start).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics2D
	{
		public const int DefaultRaycastLayers = -5;

		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) { return RaycastAll(origin, direction, Mathf.Infinity, DefaultRaycastLayers); }
		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance) { return RaycastAll(origin, direction, distance, DefaultRaycastLayers); }
		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			Ray ray = new Ray(origin, direction.sqrMagnitude > 0f ? (Vector3)direction : Vector3.right);
			foreach (Object o in Engine.FindObjects(typeof(Collider2D), false))
			{
				Collider2D c = (Collider2D)o;
				if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				float d;
				if (c.OverlapPoint(origin)) d = 0f;
				else
				{
					Bounds b = c.bounds;
					b.extents = new Vector3(b.extents.x, b.extents.y, 1f);
					Vector3 start = origin;
					if (!b.IntersectRay(new Ray(new Vector3(start.x, start.y, 0f), ray.direction), out d) || d > distance) continue;
				}
				RaycastHit2D hit = new RaycastHit2D();
				hit.m_Collider = c;
				hit.m_Distance = d;
				hit.m_Point = (Vector2)ray.GetPoint(d);
				hits.Add(hit);
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}
	}
}
