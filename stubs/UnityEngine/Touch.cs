// Stand-in for Unity's UnityEngine.Touch (engine not available here).
namespace UnityEngine
{
    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
    }
}
