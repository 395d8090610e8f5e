// Stand-in for Unity's UnityEngine.UI.Slider (engine not available here).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Setting value calls onValueChanged only when the value changes; SetValueWithoutNotify never calls it.
    /// </summary>
    public class Slider : UIBehaviour
    {
        private float _value;

        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();

        public float value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public void SetValueWithoutNotify(float input)
        {
            _value = input;
        }
    }
}
