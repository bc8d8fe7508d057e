// Stand-in for Unity's UnityEngine.Collider, BoxCollider and LayerMask (Collider.Raycast hits the box for real; no physics).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		private bool m_Enabled = true;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

		// The shape's box in the transform's local space.
		internal virtual Bounds LocalBounds
		{
			get { return new Bounds(Vector3.zero, Vector3.zero); }
		}

		public Bounds bounds
		{
			get
			{
				Bounds local = LocalBounds;
				Vector3 lo = local.min;
				Vector3 hi = local.max;
				Bounds world = new Bounds(transform.TransformPoint(lo), Vector3.zero);
				for (int i = 1; i < 8; i++)
				{
					Vector3 corner = new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z);
					world.Encapsulate(transform.TransformPoint(corner));
				}
				return world;
			}
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			if (!m_Enabled || !gameObject.activeInHierarchy)
			{
				return false;
			}
			Vector3 localOrigin = transform.InverseTransformPoint(ray.origin);
			Vector3 localAhead = transform.InverseTransformPoint(ray.origin + ray.direction);
			Ray localRay = new Ray(localOrigin, localAhead - localOrigin);
			float localDistance;
			if (!LocalBounds.IntersectRay(localRay, out localDistance))
			{
				return false;
			}
			Vector3 point = transform.TransformPoint(localRay.GetPoint(localDistance));
			float distance = (point - ray.origin).magnitude;
			if (distance > maxDistance)
			{
				return false;
			}
			hitInfo.m_Collider = this;
			hitInfo.point = point;
			hitInfo.distance = distance;
			hitInfo.normal = -ray.direction;
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override Bounds LocalBounds
		{
			get { return new Bounds(center, size); }
		}
	}

	public struct LayerMask
	{
		private static readonly List<string> s_Names = new List<string>
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI"
		};

		// Built-in layers keep Unity's numbers; any other name gets the next free user layer (8..31) the first time it is asked for.
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
			{
				return -1;
			}
			lock (s_Names)
			{
				int index = s_Names.IndexOf(layerName);
				if (index >= 0)
				{
					return index;
				}
				while (s_Names.Count < 8)
				{
					s_Names.Add("");
				}
				if (s_Names.Count >= 32)
				{
					return -1;
				}
				s_Names.Add(layerName);
				return s_Names.Count - 1;
			}
		}
	}
}
