// Stand-in for Unity's UnityEngine.CharacterController (engine not available here): moves without blocking and reports triggers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class CharacterController : Collider
    {
        [NonSerialized]
        private List<Collider> _inside = new List<Collider>();

        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }

        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => new Vector3(2f * radius, Mathf.Max(height, 2f * radius), 2f * radius);

        public void Move(Vector3 motion)
        {
            // Unlike Unity, this returns no CollisionFlags and moves even a disabled or inactive
            // controller, which Unity refuses with an error.
            transform.position += motion;
            UpdateTriggers();
        }

        // Sends OnTriggerEnter/OnTriggerExit to the scripts on this object when its box starts or stops overlapping a trigger's box.
        internal void UpdateTriggers()
        {
            if (!IsLive)
            {
                return;
            }
            _inside.RemoveAll(c => !c.IsLive);
            Bounds box = bounds;
            var now = new List<Collider>();
            foreach (GameObject go in GameObject.s_all)
            {
                foreach (Component c in go._components)
                {
                    if (c is Collider trigger && trigger.isTrigger && go != gameObject && trigger.IsLive && box.Intersects(trigger.bounds))
                    {
                        now.Add(trigger);
                    }
                }
            }
            foreach (Collider left in _inside.FindAll(c => !now.Contains(c)))
            {
                _inside.Remove(left);
                Notify("OnTriggerExit", left);
            }
            foreach (Collider entered in now.FindAll(c => !_inside.Contains(c)))
            {
                _inside.Add(entered);
                Notify("OnTriggerEnter", entered);
            }
        }

        /// <summary>
        /// Only this object's scripts get the message; Unity also tells the trigger's object.
        /// </summary>
        private void Notify(string message, Collider other)
        {
            foreach (Component c in gameObject._components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb._destroyed)
                {
                    EngineLoop.Send(mb, message, other);
                }
            }
        }
    }
}
