// Stand-in for Unity's UnityEngine.AnimationState (engine not available here).
using System;

namespace UnityEngine
{
    [Serializable]
    public class AnimationState
    {
        public string name { get; set; }
        public AnimationClip clip { get; set; }
        public bool enabled { get; set; }
        public float speed { get; set; } = 1f;
        /// <summary>
        /// Nothing in this stub advances time.
        /// </summary>
        public float time { get; set; }
        public float length => clip != null ? clip.length : 0f;
    }
}
