// Stand-in for Unity's Object.Instantiate: clones a hierarchy, copying serialized fields and remapping references inside it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        private static readonly object Skip = new object();

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                // Other objects get a memberwise copy that shares reference fields, such as a
                // material's texture dictionary; Unity's clone owns its data.
                return original.ShallowCopy();
            }
            var map = new Dictionary<Object, Object>();
            GameObject root = CreateTree(src, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component c)
                {
                    CopyFields(c, pair.Value, c.GetType(), map, 0);
                    if (c is Behaviour b)
                    {
                        ((Behaviour)pair.Value)._enabled = b._enabled;
                    }
                }
            }
            root.name = src.name + "(Clone)";
            root._activeSelf = false;
            Transform rt = root._transform;
            if (parent == null || worldPositionStays)
            {
                rt._localPosition = src._transform.position;
                rt._localRotation = src._transform.rotation;
                rt._localScale = src._transform.lossyScale;
            }
            rt.SetParent(parent, worldPositionStays);
            foreach (Object clone in map.Values)
            {
                if (clone is MonoBehaviour mb)
                {
                    EngineLoop.Register(mb);
                }
            }
            // The clone ends active even when the original was inactive; Unity's clone keeps the
            // original's active state.
            root.SetActive(true);
            return map[original];
        }

        private static GameObject CreateTree(GameObject src, Dictionary<Object, Object> map)
        {
            Transform st = src._transform;
            var dst = new GameObject(src.name, st.GetType()) { _activeSelf = src._activeSelf, tag = src.tag, layer = src.layer };
            Transform dt = dst._transform;
            map[src] = dst;
            map[st] = dt;
            dt._localPosition = st._localPosition;
            dt._localRotation = st._localRotation;
            dt._localScale = st._localScale;
            foreach (Component c in src._components)
            {
                if (!(c is Transform))
                {
                    var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    dst.Attach(copy);
                    map[c] = copy;
                }
            }
            // A prefab asset that the scene keeps under an object is not copied: the clone's references keep pointing at it.
            foreach (Transform child in st._children.FindAll(c => !c._gameObject._isAsset))
            {
                Transform ct = CreateTree(child._gameObject, map)._transform;
                ct._parent = dt;
                dt._children.Add(ct);
            }
            return dst;
        }

        private static bool IsEngineBase(Type t) =>
            t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(object);

        private static bool IsEngineType(Type t) => t.Namespace != null && (t.Namespace.StartsWith("UnityEngine") || t.Namespace.StartsWith("TMPro"));

        // Unity copies serialized fields (public or [SerializeField]); the engine's own types keep all their state.
        private static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = type; !IsEngineBase(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || !(IsEngineType(t) || f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                    {
                        continue;
                    }
                    object value = CopyValue(f.GetValue(from), map, depth);
                    if (value != Skip)
                    {
                        f.SetValue(to, value);
                    }
                }
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            // A null field of a [Serializable] class stays null here; Unity's serializer fills it
            // with a new instance.
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return value;
            }
            if (value is Object obj)
            {
                return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
            }
            Type type = value.GetType();
            if (depth > 10 || value is Delegate)
            {
                return Skip;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object item = CopyValue(array.GetValue(i), map, depth + 1);
                    copy.SetValue(item == Skip ? null : item, i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object element in (IList)value)
                {
                    object item = CopyValue(element, map, depth + 1);
                    if (item != Skip)
                    {
                        copy.Add(item);
                    }
                }
                return copy;
            }
            if (!type.IsDefined(typeof(SerializableAttribute), false) || type.Namespace != null && type.Namespace.StartsWith("System"))
            {
                return Skip;
            }
            object result;
            try
            {
                result = Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return Skip;
            }
            // The copy keeps the value's runtime type; Unity serializes a plain field by its
            // declared type, dropping a subclass's extra data.
            CopyFields(value, result, type, map, depth + 1);
            return result;
        }
    }
}
