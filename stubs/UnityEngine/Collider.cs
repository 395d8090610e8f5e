// Stand-in for Unity's UnityEngine.Collider (engine not available here): every collider is a box in its object's space.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        internal virtual Vector3 LocalCenter => Vector3.zero;
        internal virtual Vector3 LocalSize => Vector3.zero;

        internal bool IsLive => enabled && !_destroyed && gameObject.activeInHierarchy;

        // The world-space box that holds the rotated, scaled local box.
        public Bounds bounds
        {
            // Computed even when the collider is disabled or its object inactive, where Unity
            // returns empty bounds.
            get
            {
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = min * -1f;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 h = LocalSize * 0.5f;
                    Vector3 p = transform.TransformPoint(LocalCenter + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z));
                    min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
                    max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        // Slab test in local space; a ray that starts inside the box does not hit it, as in Unity.
        internal bool Intersect(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 o = transform.InverseTransformPoint(ray.origin);
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            Vector3 min = LocalCenter - LocalSize * 0.5f, max = LocalCenter + LocalSize * 0.5f;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float oi = Get(o, axis), di = Get(d, axis), lo = Get(min, axis), hi = Get(max, axis);
                if (Mathf.Abs(di) < 1e-9f)
                {
                    if (oi < lo || oi > hi)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                if (Mathf.Min(t1, t2) > tMin)
                {
                    tMin = Mathf.Min(t1, t2);
                    normal = new Vector3(axis == 0 ? -Mathf.Sign(di) : 0f, axis == 1 ? -Mathf.Sign(di) : 0f, axis == 2 ? -Mathf.Sign(di) : 0f);
                }
                tMax = Mathf.Min(tMax, Mathf.Max(t1, t2));
            }
            if (tMin > tMax || tMin < 0f || tMin > maxDistance)
            {
                return false;
            }
            distance = tMin;
            normal = transform.rotation * normal;
            return true;
        }

        private static float Get(Vector3 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : v.z;
    }
}
