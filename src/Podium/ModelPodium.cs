using System;
using UnityEngine;

/// <summary>
/// A stand's podium: shows one of its models, shared with the other visitors while sharing is on.
/// </summary>
public class ModelPodium : NetworkContent
{
    public event Action<MediaResource, AnimationExtension> ResourceChangedEvent;

    public bool IsModelLoading => throw new NotImplementedException();

    public void OnChangeShareModeClick(bool value)
    {
        throw new NotImplementedException();
    }

    public void OnUploadFileClick()
    {
        throw new NotImplementedException();
    }

    public void OnPlayingAnimationStateSwitch(bool isPlaying)
    {
        throw new NotImplementedException();
    }

    public void OnStopAnimationClick()
    {
        throw new NotImplementedException();
    }

    public void OnAnimationClick(AnimationState animation, int index)
    {
        throw new NotImplementedException();
    }

    public override byte[] Serialize()
    {
        throw new NotImplementedException();
    }

    public override void Deserialize(ArraySegment<byte> data, int offset)
    {
        throw new NotImplementedException();
    }
}
