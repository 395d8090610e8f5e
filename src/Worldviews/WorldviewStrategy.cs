using UnityEngine;

/// <summary>
/// One way of seeing the world: it turns input into moves of the camera target owner, and its
/// camera manager places the camera. The scene sets which worldview a strategy represents; photo
/// mode is an OperatorWorldview set to PhotoMode, flying the camera target alone (the visitor then
/// moves through VisitorPhotoModeBehaviour).
/// </summary>
public abstract class WorldviewStrategy : MonoBehaviour
{
    [SerializeField] private EWorldviewType _representedWorldview;
    [SerializeField] protected CameraManager _cameraManager;

    protected ICameraTargetOwner _cameraTargetOwner;

    public EWorldviewType RepresentedWorldview => _representedWorldview;

    public void Initialize(ICameraTargetOwner owner)
    {
        _cameraTargetOwner = owner;
        ResetParameters();
    }

    /// <summary>
    /// The owner is told first, so that it has this view's move behaviour before the next frame.
    /// </summary>
    public void SetActiveStrategyBehaviour(bool active)
    {
        if (active)
        {
            _cameraTargetOwner.OnWorldviewChanged(_representedWorldview);
            ResetParameters();
            _cameraManager.Follow(_cameraTargetOwner.CameraTarget);
        }
        else
        {
            _cameraManager.Follow(null);
        }
    }

    public void ResetView()
    {
        ResetParameters();
        _cameraTargetOwner.ResetCameraTarget();
        _cameraManager.ResetView();
    }

    protected abstract void ResetParameters();

    public abstract void OnFrameUpdate();

    public abstract void ApplyHorizontalDirectionChange(Vector2 direction);

    public virtual void ApplyVerticalDirectionChange(float direction) { }

    public abstract void ApplyLookChange(Vector2 value);

    public abstract void ApplyBoostChange(bool enabled);

    public abstract void ApplyJump();

    /// <summary>
    /// The zoom moves the camera target's height (near zoom values only) and the camera's distance.
    /// </summary>
    public virtual void ApplyZoom(float value)
    {
        _cameraTargetOwner.ApplyZoom(value);
        _cameraManager.ApplyZoom(value);
    }
}
