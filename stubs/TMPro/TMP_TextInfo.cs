// Stand-in for TextMeshPro's TMPro.TMP_TextInfo (package not available here).
namespace TMPro
{
    /// <summary>
    /// What TMP_Text learned from its markup: the links, in text order.
    /// </summary>
    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }
}
