// Stand-in for TextMeshPro's TMPro.TMP_Text (package not available here).
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Text with rich-text tags; textInfo describes the current text.
    /// </summary>
    public class TMP_Text : Graphic
    {
        private string _text = string.Empty;

        public string text
        {
            get { return _text; }
            set { _text = value ?? string.Empty; }
        }

        public TMP_TextInfo textInfo => new TMP_TextInfo(this);
    }
}
