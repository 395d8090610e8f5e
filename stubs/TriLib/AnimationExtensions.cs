// Stand-in for TriLib's TriLibCore.Extensions.AnimationExtensions (package not available here).
using System.Collections.Generic;
using UnityEngine;

namespace TriLibCore.Extensions
{
    public static class AnimationExtensions
    {
        /// <summary>
        /// The clips of the legacy Animation's states, in the order they were added.
        /// </summary>
        public static List<AnimationClip> GetAllAnimationClips(this Animation animation)
        {
            var clips = new List<AnimationClip>();
            foreach (AnimationState state in animation)
            {
                clips.Add(state.clip);
            }
            return clips;
        }
    }
}
