// Stand-in for Unity's UnityEngine.CapsuleCollider (engine not available here): taken as its upright bounding box.
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }

        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => new Vector3(2f * radius, Mathf.Max(height, 2f * radius), 2f * radius);
    }
}
