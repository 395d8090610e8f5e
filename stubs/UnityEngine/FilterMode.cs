// Stand-in for Unity's UnityEngine.FilterMode (engine not available here).
namespace UnityEngine
{
    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }
}
