// Stand-in for Unity's UnityEngine.Animator (engine not available here): keeps the parameters it is given.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

        public void SetBool(string name, bool value) => _parameters[name] = value;
        public void SetFloat(string name, float value) => _parameters[name] = value;
        public bool GetBool(string name) => _parameters.TryGetValue(name, out object v) && (bool)v;
        public float GetFloat(string name) => _parameters.TryGetValue(name, out object v) ? (float)v : 0f;
    }
}
