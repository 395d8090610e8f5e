// Stand-in for Unity's UnityEngine.Sprite (engine not available here).
namespace UnityEngine
{
    /// <summary>
    /// Both Create overloads keep only the texture; rect, pivot, pixels per unit, extrude and mesh
    /// type are ignored, though Unity builds the sprite from them.
    /// </summary>
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) =>
            Create(texture, rect, pivot);
    }
}
