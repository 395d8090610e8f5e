using UnityEngine;

/// <summary>
/// What the worldviews move and watch: the owner's body, the camera target on it and the behaviour
/// that moves them, told when the worldview changes and when the view zooms or resets.
/// </summary>
public interface ICameraTargetOwner
{
    Transform Owner { get; }
    Transform CameraTarget { get; }
    CameraTargetOwnerMoveBehaviour OwnerMoveBehaviour { get; }

    void OnWorldviewChanged(EWorldviewType viewBehaviour);
    void ApplyZoom(float value);
    void ResetCameraTarget();
}
