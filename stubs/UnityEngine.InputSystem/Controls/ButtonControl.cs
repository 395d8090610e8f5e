// Stand-in for the Input System's UnityEngine.InputSystem.Controls.ButtonControl (package not available here).
namespace UnityEngine.InputSystem.Controls
{
    /// <summary>
    /// A button whose pressed state the host sets.
    /// </summary>
    public class ButtonControl
    {
        public bool isPressed { get; set; }
    }
}
