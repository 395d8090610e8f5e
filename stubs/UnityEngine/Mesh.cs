// Stand-in for Unity's UnityEngine.Mesh (engine not available here).
namespace UnityEngine
{
    public class Mesh : Object
    {
    }
}
