// Stand-in for Unity's UnityEngine.RequireComponent (engine not available here): adding a component adds the ones it requires.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type _required;

        public RequireComponent(Type requiredComponent)
        {
            _required = requiredComponent;
        }
    }
}
