// Stand-in for Unity's UnityEngine.EventSystems.IPointerMoveHandler (engine not available here).
namespace UnityEngine.EventSystems
{
    public interface IPointerMoveHandler : IEventSystemHandler
    {
        void OnPointerMove(PointerEventData eventData);
    }
}
