// Stand-in for Unity's UnityEngine.HeaderAttribute (engine not available here): an inspector label.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }
}
