// Stand-in for Unity's UnityEngine.Renderer (engine not available here): nothing is drawn.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [NonSerialized]
        private Material _instance;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }

        // Like Unity, the first read gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (_instance == null || _instance != sharedMaterial)
                {
                    _instance = sharedMaterial != null ? new Material(sharedMaterial) : new Material();
                    sharedMaterial = _instance;
                }
                return _instance;
            }
        }
    }
}
