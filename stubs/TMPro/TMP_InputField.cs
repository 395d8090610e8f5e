// Stand-in for TextMeshPro's TMPro.TMP_InputField (package not available here).
using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// An editable text field; the host or a test types by setting text.
    /// </summary>
    public class TMP_InputField : MonoBehaviour
    {
        public string text { get; set; } = string.Empty;
    }
}
