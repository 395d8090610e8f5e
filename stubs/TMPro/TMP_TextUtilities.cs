// Stand-in for TextMeshPro's TMPro.TMP_TextUtilities (package not available here).
using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// A plain layout: one line whose bottom-left corner is the text's world position, each visible
    /// character a cell of CharWidth by LineHeight pixels.
    /// </summary>
    public static class TMP_TextUtilities
    {
        private const float CharWidth = 10f;
        private const float LineHeight = 20f;

        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            Vector3 origin = text.transform.position;
            if (position.y < origin.y || position.y >= origin.y + LineHeight || position.x < origin.x)
            {
                return -1;
            }
            int cell = (int)((position.x - origin.x) / CharWidth);
            TMP_LinkInfo[] links = text.textInfo.linkInfo;
            for (int i = 0; i < links.Length; i++)
            {
                if (cell >= links[i].linkTextfirstCharacterIndex && cell < links[i].linkTextfirstCharacterIndex + links[i].linkTextLength)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
