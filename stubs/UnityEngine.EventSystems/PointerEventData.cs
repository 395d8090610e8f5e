// Stand-in for Unity's UnityEngine.EventSystems.PointerEventData (engine not available here).
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// A pointer event that the host makes and hands to the pointer handlers; position is in screen pixels.
    /// </summary>
    public class PointerEventData
    {
        public Vector2 position { get; set; }
    }
}
