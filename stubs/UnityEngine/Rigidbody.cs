// Stand-in for Unity's UnityEngine.Rigidbody (engine not available here): only turning, with a unit inertia.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        /// <summary>
        /// This is only stored: no gravity or linear motion is simulated, unlike Unity's body.
        /// </summary>
        public bool useGravity { get; set; } = true;
        public float angularDrag { get; set; } = 0.05f;
        public float maxAngularVelocity { get; set; } = 7f;
        public Vector3 angularVelocity { get; set; }

        public void AddTorque(Vector3 torque)
        {
            angularVelocity += torque * Time.fixedDeltaTime;
        }

        internal void Step(float dt)
        {
            Vector3 w = angularVelocity * Mathf.Max(0f, 1f - angularDrag * dt);
            if (w.magnitude > maxAngularVelocity)
            {
                w = w.normalized * maxAngularVelocity;
            }
            angularVelocity = w;
            if (w.sqrMagnitude > 1e-12f)
            {
                transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * transform.rotation;
            }
        }
    }
}
