// Stand-in for TextMeshPro's TMPro.TextMeshProUGUI (package not available here).
namespace TMPro
{
    /// <summary>
    /// The UI text component.
    /// </summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
