// Stand-in for Unity's UnityEngine.Object (engine not available here).
namespace UnityEngine
{
    public class Object
    {
        private string _name;
        internal bool _destroyed;

        /// <summary>
        /// Reads and writes even after destruction, while Unity throws when a destroyed object's
        /// name is used.
        /// </summary>
        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        public HideFlags hideFlags { get; set; }

        // Like Unity, the object goes at the end of the frame; until then it still compares unequal to null.
        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                EngineLoop.ScheduleDestroy(obj);
            }
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)ObjectCloner.Clone(original, parent, worldPositionStays);

        internal virtual void DestroyNow()
        {
            _destroyed = true;
        }

        internal Object ShallowCopy() => (Object)MemberwiseClone();

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a._destroyed;
            bool bNull = (object)b == null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => o != null;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && _destroyed;

        public override int GetHashCode() => base.GetHashCode();
    }
}
