// Stand-in for Unity's UnityEngine.SpriteMeshType (engine not available here).
namespace UnityEngine
{
    public enum SpriteMeshType
    {
        FullRect,
        Tight
    }
}
