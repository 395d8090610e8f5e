// Stand-in for Unity's UnityEngine.AnimationClip (engine not available here).
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }
    }
}
