// Stand-in for Unity's UnityEngine.EventSystems.IPointerClickHandler (engine not available here).
namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
