// Stand-in for Unity's UnityEngine.GameObject (engine not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_all = new List<GameObject>();
        internal readonly List<Component> _components = new List<Component>();
        internal Transform _transform;
        internal bool _activeSelf = true;
        // A prefab asset: not in the scene, so neither it nor its children wake; its clones do.
        internal bool _isAsset;

        public GameObject(string name) : this(name, typeof(Transform))
        {
        }

        internal GameObject(string name, Type transformType)
        {
            EngineLoop.EnsureContext();
            this.name = name;
            _transform = (Transform)Activator.CreateInstance(transformType, true);
            Attach(_transform);
            s_all.Add(this);
        }

        public Transform transform => _transform;
        /// <summary>
        /// Any string is accepted here; Unity throws when the tag is not defined in its tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is kept here; Unity rejects layers outside 0 to 31 with an error.
        /// </summary>
        public int layer { get; set; }
        public bool activeInHierarchy => !_isAsset && _activeSelf && (_transform._parent == null || _transform._parent._gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (was != activeInHierarchy)
            {
                RefreshTree(this);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                ReplaceTransform(type);
                return _transform;
            }
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                Type required = require._required;
                if (typeof(Component).IsAssignableFrom(required) && !required.IsAbstract && !_components.Exists(required.IsInstanceOfType))
                {
                    AddComponent(required);
                }
            }
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            SceneLoader.Fill(component);
            if (component is MonoBehaviour mb)
            {
                EngineLoop.Register(mb);
                if (activeInHierarchy)
                {
                    mb._awakened = true;
                    EngineLoop.Send(mb, "Awake");
                    mb.Refresh();
                }
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in _components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>()
        {
            var list = new List<T>();
            Collect(this, false, list);
            return list.Count > 0 ? list[0] : default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>();
            Collect(this, false, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            Collect(this, includeInactive, results);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = _transform; t != null; t = t._parent)
            {
                T c = t._gameObject.activeInHierarchy ? t._gameObject.GetComponent<T>() : default;
                if (c != null)
                {
                    return c;
                }
            }
            return default;
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> results)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go._components)
            {
                if (c is T t)
                {
                    results.Add(t);
                }
            }
            foreach (Transform child in go._transform._children)
            {
                Collect(child._gameObject, includeInactive, results);
            }
        }

        internal void Attach(Component component)
        {
            component._gameObject = this;
            _components.Add(component);
        }

        private void ReplaceTransform(Type type)
        {
            if (_transform.GetType() == type)
            {
                return;
            }
            Transform old = _transform;
            var t = (Transform)Activator.CreateInstance(type, true);
            t._gameObject = this;
            t.CopyFrom(old);
            _components[_components.IndexOf(old)] = t;
            _transform = t;
        }

        // Runs Awake/OnEnable/OnDisable after this object's active-in-hierarchy state may have changed.
        internal static void RefreshTree(GameObject go)
        {
            foreach (Component c in go._components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb._destroyed)
                {
                    if (!mb._awakened && go.activeInHierarchy)
                    {
                        mb._awakened = true;
                        EngineLoop.Send(mb, "Awake");
                    }
                    mb.Refresh();
                    if (!go.activeInHierarchy)
                    {
                        EngineLoop.StopCoroutines(mb);
                    }
                }
            }
            foreach (Transform child in go._transform._children.ToArray())
            {
                if (child._gameObject._activeSelf)
                {
                    RefreshTree(child._gameObject);
                }
            }
        }

        internal override void DestroyNow()
        {
            if (_destroyed)
            {
                return;
            }
            foreach (Transform child in _transform._children.ToArray())
            {
                child._gameObject.DestroyNow();
            }
            foreach (Component c in _components.ToArray())
            {
                c.DestroyNow();
            }
            _transform._parent?._children.Remove(_transform);
            s_all.Remove(this);
            base.DestroyNow();
        }
    }
}
