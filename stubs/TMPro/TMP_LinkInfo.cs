// Stand-in for TextMeshPro's TMPro.TMP_LinkInfo (package not available here).
namespace TMPro
{
    /// <summary>
    /// One link: where its id sits in the markup, and which visible characters its text covers.
    /// </summary>
    public struct TMP_LinkInfo
    {
        public TMP_Text textComponent;
        public int linkIdFirstCharacterIndex;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        private readonly string _linkId;

        internal TMP_LinkInfo(TMP_Text text, int idIndex, string id, int firstVisible)
        {
            textComponent = text;
            linkIdFirstCharacterIndex = idIndex;
            _linkId = id;
            linkTextfirstCharacterIndex = firstVisible;
            linkTextLength = 0;
        }

        public string GetLinkID()
        {
            return _linkId;
        }
    }
}
