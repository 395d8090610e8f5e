// Stand-in for Unity's UnityEngine.SerializeField (engine not available here): marks what a scene sets.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
