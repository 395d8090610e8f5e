// Stand-in for TextMeshPro's TMPro.TMP_Dropdown (package not available here).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    /// <summary>
    /// Setting value calls onValueChanged only when the value changes; SetValueWithoutNotify never calls it.
    /// </summary>
    public class TMP_Dropdown : MonoBehaviour
    {
        private int _value;

        public List<OptionData> options { get; } = new List<OptionData>();
        public UnityEvent<int> onValueChanged { get; } = new UnityEvent<int>();

        public int value
        {
            get { return _value; }
            // Any int is kept here, even one past the last option or with no options at all, while
            // TextMeshPro's TMP_Dropdown clamps the value to the options' indexes.
            set
            {
                if (_value != value)
                {
                    _value = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public void SetValueWithoutNotify(int input)
        {
            _value = input;
        }

        public void ClearOptions()
        {
            options.Clear();
            _value = 0;
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                this.options.Add(new OptionData(option));
            }
        }

        public class OptionData
        {
            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; }
        }
    }
}
