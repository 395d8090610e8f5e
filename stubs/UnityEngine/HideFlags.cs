// Stand-in for Unity's UnityEngine.HideFlags (engine not available here).
namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0,
        HideAndDontSave = 61
    }
}
