// Stand-in for Unity's UnityEngine.SkinnedMeshRenderer (engine not available here).
namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public bool updateWhenOffscreen { get; set; }
    }
}
