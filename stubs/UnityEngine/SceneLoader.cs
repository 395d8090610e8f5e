// Stand-in for Unity's scene loading: a new component's empty serialized references get blank placeholder objects.
using System;
using System.Reflection;

namespace UnityEngine
{
    internal static class SceneLoader
    {
        private const int MaxDepth = 3;
        private static int s_depth;

        // Fills null [SerializeField]/public fields of a concrete Component type or GameObject with a new child object named after the field.
        internal static void Fill(Component component)
        {
            if (s_depth >= MaxDepth)
            {
                return;
            }
            s_depth++;
            try
            {
                for (Type t = component.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        Type ft = f.FieldType;
                        bool fillable = ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && !ft.ContainsGenericParameters;
                        if (!fillable || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.GetValue(component) != null)
                        {
                            continue;
                        }
                        bool isTransform = typeof(Transform).IsAssignableFrom(ft);
                        var go = new GameObject(f.Name, isTransform ? ft : typeof(Transform));
                        go._transform.SetParent(component.transform, false);
                        f.SetValue(component, ft == typeof(GameObject) ? go : isTransform ? go._transform : (object)go.AddComponent(ft));
                    }
                }
            }
            finally
            {
                s_depth--;
            }
        }
    }
}
