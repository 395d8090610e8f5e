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
    public event Action<AnimationInfo> StateChangedEvent;

    public AnimationExtension(Animation animation, AnimationInfo info)
    {
        throw new NotImplementedException();
    }

    public int AnimationsCount => throw new NotImplementedException();
    public AnimationState CurrentPlayedAnimation => throw new NotImplementedException();

    public void Apply(AnimationInfo info)
    {
        throw new NotImplementedException();
    }

    public IEnumerator<AnimationState> GetEnumerator()
    {
        throw new NotImplementedException();
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
