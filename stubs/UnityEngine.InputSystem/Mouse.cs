// Stand-in for the Input System's UnityEngine.InputSystem.Mouse (package not available here).
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// The mouse whose state the host feeds; current is settable so a host or test can swap it.
    /// </summary>
    public class Mouse
    {
        public static Mouse current { get; set; } = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl();
    }
}
