// Stand-in for Unity's UnityEngine.Material (engine not available here): keeps its textures by property name.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Stores only textures; Unity materials also hold a shader and other properties.
    /// </summary>
    public class Material : Object
    {
        private readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();

        internal Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            foreach (KeyValuePair<string, Texture> pair in source._textures)
            {
                _textures[pair.Key] = pair.Value;
            }
        }

        public void SetTexture(string name, Texture value) => _textures[name] = value;

        public Texture GetTexture(string name) => _textures.TryGetValue(name, out Texture t) ? t : null;
    }
}
