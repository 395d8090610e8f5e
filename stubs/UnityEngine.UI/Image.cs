// Stand-in for Unity's UnityEngine.UI.Image (engine not available here).
namespace UnityEngine.UI
{
    /// <summary>
    /// A UI element that shows a sprite.
    /// </summary>
    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }
}
