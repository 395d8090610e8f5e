using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays, pauses and stops the clips of a model's legacy Animation as an AnimationInfo describes,
/// and lists the clips' states.
/// </summary>
public class AnimationExtension : IEnumerable<AnimationState>
{
    private readonly Animation _animation;
    private AnimationInfo _info;

    public event Action<AnimationInfo> StateChangedEvent;

    public AnimationExtension(Animation animation, AnimationInfo info)
    {
        _animation = animation;
        Apply(info);
    }

    public int AnimationsCount => _animation.GetClipCount();
    public AnimationState CurrentPlayedAnimation => _animation[_info.ActiveAnimationName];

    /// <summary>
    /// Playing and pausing keep the clip's time when it is already the one playing; a pause is a
    /// zero speed, as the legacy Animation has no pause of its own. Stopping rewinds every clip.
    /// </summary>
    public void Apply(AnimationInfo info)
    {
        _info = info;
        if (info.AnimationState == LanrolinAnimationState.Stopped)
        {
            _animation.Stop();
        }
        else
        {
            _animation.Play(info.ActiveAnimationName);
            CurrentPlayedAnimation.speed = info.AnimationState == LanrolinAnimationState.Playing ? 1f : 0f;
        }

        StateChangedEvent?.Invoke(info);
    }

    public IEnumerator<AnimationState> GetEnumerator()
    {
        foreach (AnimationState state in _animation)
        {
            yield return state;
        }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
