// Stand-in for Unity's UnityEngine.Physics (engine not available here): rays against collider boxes and a plain fixed step.
namespace UnityEngine
{
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            bool found = false;
            foreach (GameObject go in GameObject.s_all)
            {
                if ((layerMask & (1 << go.layer)) == 0)
                {
                    continue;
                }
                foreach (Component c in go._components)
                {
                    if (c is Collider collider && collider.IsLive && collider.Intersect(ray, maxDistance, out float distance, out Vector3 normal))
                    {
                        maxDistance = distance;
                        found = true;
                        hitInfo = new RaycastHit { collider = collider, distance = distance, normal = normal, point = ray.GetPoint(distance) };
                    }
                }
            }
            return found;
        }

        // One fixed step: rigid bodies turn by their angular velocity, character controllers see triggers they were moved into or out of.
        internal static void Simulate(float dt)
        {
            foreach (GameObject go in GameObject.s_all.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go._components.ToArray())
                {
                    if (c is Rigidbody body)
                    {
                        body.Step(dt);
                    }
                    else if (c is CharacterController controller)
                    {
                        controller.UpdateTriggers();
                    }
                }
            }
        }
    }
}
