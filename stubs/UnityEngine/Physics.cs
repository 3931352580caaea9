// Stand-in for Unity 4's UnityEngine.Physics, Collider and BoxCollider (rays against boxes, no simulation).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		/// The box in world space, or null for shapes the stand-in does not know.
		internal virtual Bounds? WorldBox()
		{
			return null;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		/// Placed by the transform's position and lossy scale (rotation ignored).
		internal override Bounds? WorldBox()
		{
			Vector3 scale = transform.lossyScale;
			Vector3 s = Vector3.Scale(scale, size);
			return new Bounds(transform.position + Vector3.Scale(scale, center), new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
		}
	}

	public static class Physics
	{
		const int DefaultRaycastLayers = ~(1 << 2);

		/// The nearest box the ray enters within distance, on a layer in layerMask.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			List<RaycastHit> hits = Cast(origin, direction, distance, layerMask);
			hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
			return hits.Count > 0;
		}

		/// Every box the ray enters, nearest first.
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction)
		{
			return Cast(origin, direction, float.PositiveInfinity, DefaultRaycastLayers).ToArray();
		}

		static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float distance, int layerMask)
		{
			Vector3 dir = direction.normalized;
			List<KeyValuePair<float, RaycastHit>> found = new List<KeyValuePair<float, RaycastHit>>();
			foreach (GameObject go in EngineHost.objects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
					continue;
				foreach (Component c in go.components)
				{
					Collider col = c as Collider;
					Bounds? box = col != null ? col.WorldBox() : null;
					float t;
					if (box.HasValue && Enter(origin, dir, box.Value, out t) && t <= distance)
					{
						RaycastHit hit = new RaycastHit();
						hit.collider = col;
						hit.point = origin + dir * t;
						found.Add(new KeyValuePair<float, RaycastHit>(t, hit));
					}
				}
			}
			found.Sort((a, b) => a.Key.CompareTo(b.Key));
			return found.ConvertAll(p => p.Value);
		}

		/// Slab test; a ray starting inside the box does not hit it, as in Unity.
		static bool Enter(Vector3 o, Vector3 d, Bounds box, out float t)
		{
			float[] origin = { o.x, o.y, o.z }, dir = { d.x, d.y, d.z };
			Vector3 lo = box.min, hi = box.max;
			float[] min = { lo.x, lo.y, lo.z }, max = { hi.x, hi.y, hi.z };
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				if (dir[i] == 0f)
				{
					if (origin[i] < min[i] || origin[i] > max[i])
					{
						t = 0f;
						return false;
					}
					continue;
				}
				float a = (min[i] - origin[i]) / dir[i], b = (max[i] - origin[i]) / dir[i];
				near = Math.Max(near, Math.Min(a, b));
				far = Math.Min(far, Math.Max(a, b));
			}
			t = near;
			return near <= far && near >= 0f;
		}
	}
}
