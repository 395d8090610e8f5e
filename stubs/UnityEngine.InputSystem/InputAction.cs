// Stand-in for the Input System's UnityEngine.InputSystem.InputAction (package not available here).
namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Only the callback context: the host makes one per input callback with the phase and the value.
    /// </summary>
    public class InputAction
    {
        public struct CallbackContext
        {
            private readonly object _value;

            public CallbackContext(InputActionPhase phase, object value)
            {
                this.phase = phase;
                _value = value;
            }

            public InputActionPhase phase { get; }

            public TValue ReadValue<TValue>() where TValue : struct
            {
                return _value is TValue typed ? typed : default(TValue);
            }
        }
    }
}
