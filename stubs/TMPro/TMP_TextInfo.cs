// Stand-in for TextMeshPro's TMPro.TMP_TextInfo (package not available here).
using System.Collections.Generic;

namespace TMPro
{
    /// <summary>
    /// What the markup of a text holds: its <link="id">...</link> spans, in text order.
    /// </summary>
    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo;

        // Every <...> is a tag and takes no cell; every other character is one visible cell.
        internal TMP_TextInfo(TMP_Text component)
        {
            string text = component.text;
            var links = new List<TMP_LinkInfo>();
            int visible = 0;
            int open = -1;
            for (int i = 0; i < text.Length; i++)
            {
                int close = text[i] == '<' ? text.IndexOf('>', i) : -1;
                if (close < 0)
                {
                    visible++;
                    continue;
                }
                string tag = text.Substring(i + 1, close - i - 1);
                if (tag.StartsWith("link="))
                {
                    int idStart = i + 6;
                    int idEnd = close;
                    if (text[idStart] == '"')
                    {
                        idStart++;
                        idEnd = text.IndexOf('"', idStart);
                    }
                    links.Add(new TMP_LinkInfo(component, idStart, text.Substring(idStart, idEnd - idStart), visible));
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
            linkInfo = links.ToArray();
        }
    }
}
