// Stand-in for Unity's UnityEngine.Animation (legacy clips; engine not available here): plays by name, nothing is sampled.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animation : Behaviour, IEnumerable
    {
        private List<AnimationState> _states = new List<AnimationState>();

        /// <summary>
        /// Nothing advances time here, so isPlaying stays true until Stop or a Play of another
        /// name, while Unity ends clips that are not looped.
        /// </summary>
        public bool isPlaying => _states.Exists(s => s.enabled);

        public AnimationState this[string name] => _states.Find(s => s.name == name);

        public void AddClip(AnimationClip clip, string newName)
        {
            _states.Add(new AnimationState { name = newName, clip = clip });
        }

        public int GetClipCount() => _states.Count;

        public bool Play(string animation)
        {
            foreach (AnimationState state in _states)
            {
                if (!state.enabled || state.name != animation)
                {
                    state.time = 0f;
                }
                state.enabled = state.name == animation;
            }
            return this[animation] != null;
        }

        public void Stop()
        {
            foreach (AnimationState state in _states)
            {
                state.enabled = false;
                state.time = 0f;
            }
        }

        public IEnumerator GetEnumerator() => _states.GetEnumerator();
    }
}
