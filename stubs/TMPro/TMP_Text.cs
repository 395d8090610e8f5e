// Stand-in for TextMeshPro's TMPro.TMP_Text (package not available here).
using System.Collections.Generic;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Text with rich-text tags; setting text refills textInfo with the <link="id">...</link> spans.
    /// </summary>
    public class TMP_Text : Graphic
    {
        private string _text = string.Empty;

        public TMP_TextInfo textInfo { get; } = new TMP_TextInfo();

        public string text
        {
            get { return _text; }
            set
            {
                _text = value ?? string.Empty;
                ParseLinks();
            }
        }

        // Walks the markup: every <...> is a tag and takes no cell; every other character is one visible cell.
        private void ParseLinks()
        {
            var links = new List<TMP_LinkInfo>();
            int visible = 0;
            int open = -1;
            for (int i = 0; i < _text.Length; i++)
            {
                int close = _text[i] == '<' ? _text.IndexOf('>', i) : -1;
                if (close < 0)
                {
                    visible++;
                    continue;
                }
                string tag = _text.Substring(i + 1, close - i - 1);
                if (tag.StartsWith("link="))
                {
                    int idStart = i + 6;
                    int idEnd = close;
                    if (_text[idStart] == '"')
                    {
                        idStart++;
                        idEnd = _text.IndexOf('"', idStart);
                    }
                    links.Add(new TMP_LinkInfo(this, idStart, _text.Substring(idStart, idEnd - idStart), visible));
                    open = links.Count - 1;
                }
                else if (tag == "/link" && open >= 0)
                {
                    TMP_LinkInfo link = links[open];
                    link.linkTextLength = visible - link.linkTextfirstCharacterIndex;
                    links[open] = link;
                    open = -1;
                }
                i = close;
            }
            textInfo.linkInfo = links.ToArray();
        }
    }
}
