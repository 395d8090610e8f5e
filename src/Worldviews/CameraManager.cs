using UnityEngine;

/// <summary>
/// Keeps the main camera on the followed camera target, with its rotation; nothing while it follows
/// none.
/// </summary>
public class CameraManager : MonoBehaviour
{
    protected Transform _target;

    public void Follow(Transform target)
    {
        _target = target;
        if (_target != null)
        {
            ResetView();
        }
    }

    public virtual void ResetView() { }

    public virtual void ApplyZoom(float value) { }

    protected virtual void LateUpdate()
    {
        if (_target == null)
        {
            return;
        }

        Transform camera = Camera.main.transform;
        camera.position = _target.position;
        camera.rotation = _target.rotation;
    }
}
