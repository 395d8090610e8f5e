// Stand-in for Unity's UnityEngine.ContextMenu (engine not available here): an editor menu item.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName)
        {
        }
    }
}
