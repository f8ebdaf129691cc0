// Stands in for the Unity engine: UnityEngine.Physics2D. Nothing moves by physics; a ray is tested against the
// enabled 2D colliders of active objects, and after each FixedUpdate step overlapping colliders (boxes by their
// world bounds, circles as circles; rotation left out) raise OnTriggerEnter2D when they start to overlap, where
// one of the two is a trigger and one has a Rigidbody2D on its object or above.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics2D
	{
		const int DefaultRaycastLayers = -5;

		static HashSet<long> s_Touching = new HashSet<long>();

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

		internal static void Simulate()
		{
			List<Collider2D> colliders = new List<Collider2D>();
			foreach (Object o in Engine.FindObjects(typeof(Collider2D), false))
				if (((Collider2D)o).enabled) colliders.Add((Collider2D)o);
			HashSet<long> touching = new HashSet<long>();
			List<KeyValuePair<Collider2D, Collider2D>> entered = new List<KeyValuePair<Collider2D, Collider2D>>();
			for (int i = 0; i < colliders.Count; i++)
				for (int j = i + 1; j < colliders.Count; j++)
				{
					Collider2D a = colliders[i], b = colliders[j];
					if (!a.isTrigger && !b.isTrigger) continue;
					Rigidbody2D ra = a.GetComponentInParent<Rigidbody2D>(), rb = b.GetComponentInParent<Rigidbody2D>();
					if (ra == null && rb == null) continue;
					if (ra != null && ra == rb) continue;
					if (!Overlap(a, b)) continue;
					long key = a.GetInstanceID() < b.GetInstanceID() ? ((long)a.GetInstanceID() << 32) | (uint)b.GetInstanceID() : ((long)b.GetInstanceID() << 32) | (uint)a.GetInstanceID();
					touching.Add(key);
					if (!s_Touching.Contains(key)) entered.Add(new KeyValuePair<Collider2D, Collider2D>(a, b));
				}
			// Only enter messages come from this; a pair that stops overlapping just drops out of
			// the set, with no OnTriggerExit2D or OnTriggerStay2D as Unity would send, and solid
			// pairs get no collision messages.
			s_Touching = touching;
			foreach (KeyValuePair<Collider2D, Collider2D> p in entered)
			{
				Tell(p.Key, p.Value);
				Tell(p.Value, p.Key);
			}
		}

		static void Tell(Collider2D self, Collider2D other)
		{
			if (self == null || other == null || !self.gameObject.activeInHierarchy) return;
			self.gameObject.SendMessage("OnTriggerEnter2D", other, SendMessageOptions.DontRequireReceiver);
			Rigidbody2D body = self.GetComponentInParent<Rigidbody2D>();
			if (body != null && body.gameObject != self.gameObject)
				body.gameObject.SendMessage("OnTriggerEnter2D", other, SendMessageOptions.DontRequireReceiver);
		}

		static bool Overlap(Collider2D a, Collider2D b)
		{
			CircleCollider2D ca = a as CircleCollider2D, cb = b as CircleCollider2D;
			if (ca != null && cb != null)
			{
				float r = ca.WorldRadius + cb.WorldRadius;
				return ((Vector2)ca.bounds.center - (Vector2)cb.bounds.center).sqrMagnitude <= r * r;
			}
			if (ca != null || cb != null)
			{
				CircleCollider2D c = ca ?? cb;
				Bounds box = (ca != null ? b : a).bounds;
				Vector2 center = c.bounds.center;
				Vector2 closest = new Vector2(Mathf.Clamp(center.x, box.min.x, box.max.x), Mathf.Clamp(center.y, box.min.y, box.max.y));
				return (center - closest).sqrMagnitude <= c.WorldRadius * c.WorldRadius;
			}
			Bounds ba = a.bounds, bb = b.bounds;
			return ba.min.x <= bb.max.x && ba.max.x >= bb.min.x && ba.min.y <= bb.max.y && ba.max.y >= bb.min.y;
		}

		internal static void Reset() { s_Touching = new HashSet<long>(); }
	}
}
