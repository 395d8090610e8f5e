// Stand-in for Unity's scene loading: a new component's empty serialized references get blank placeholder objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class SceneLoader
    {
        private const int MaxDepth = 3;
        private static int s_depth;

        // Fills null [SerializeField]/public fields of a concrete Component type or GameObject with a new child object named after the field.
        // A field named ...Prefab gets a prefab asset, which never wakes; a placeholder whose own references are past the depth limit stays inactive.
        internal static void Fill(Component component)
        {
            if (s_depth >= MaxDepth)
            {
                return;
            }
            s_depth++;
            try
            {
                foreach (FieldInfo f in References(component.GetType()))
                {
                    Type ft = f.FieldType;
                    if (f.GetValue(component) != null)
                    {
                        continue;
                    }
                    bool isTransform = typeof(Transform).IsAssignableFrom(ft);
                    var go = new GameObject(f.Name, isTransform ? ft : typeof(Transform));
                    go._transform.SetParent(component.transform, false);
                    go._isAsset = f.Name.EndsWith("Prefab");
                    go._activeSelf = s_depth < MaxDepth || !References(ft).Any();
                    f.SetValue(component, ft == typeof(GameObject) ? go : isTransform ? go._transform : (object)go.AddComponent(ft));
                }
            }
            finally
            {
                s_depth--;
            }
        }

        // The fields of a component that a scene would set to a GameObject or a concrete component.
        private static IEnumerable<FieldInfo> References(Type type)
        {
            for (Type t = type; typeof(Component).IsAssignableFrom(t) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type ft = f.FieldType;
                    bool fillable = ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && !ft.ContainsGenericParameters;
                    if (fillable && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                    {
                        yield return f;
                    }
                }
            }
        }
    }
}
