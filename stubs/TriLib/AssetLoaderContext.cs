// Stand-in for TriLib's TriLibCore.AssetLoaderContext (package not available here).
using UnityEngine;

namespace TriLibCore
{
    /// <summary>
    /// What a model load made.
    /// </summary>
    public class AssetLoaderContext
    {
        public GameObject RootGameObject;
    }
}
