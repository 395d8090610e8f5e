// Stand-in for the Input System's UnityEngine.InputSystem.InputActionPhase (package not available here).
namespace UnityEngine.InputSystem
{
    public enum InputActionPhase
    {
        Started,
        Performed,
        Canceled
    }
}
