using UnityEngine;

/// <summary>
/// Orbits the main camera around the camera target: look input turns the orbit, zoom sets its
/// distance, and a reset puts the camera behind the target.
/// </summary>
public class FreeLookCameraManager : CameraManager
{
    [SerializeField] private float _minPitch = -20f;
    [SerializeField] private float _maxPitch = 70f;
    [SerializeField] private float _resetPitch = 15f;

    private float _yaw;
    private float _pitch;
    private float _distance = 3f;

    public void ApplyLookDirection(Vector2 value)
    {
        _yaw += value.x;
        _pitch = Mathf.Clamp(_pitch - value.y, _minPitch, _maxPitch);
    }

    public override void ApplyZoom(float value)
    {
        _distance = value;
    }

    public override void ResetView()
    {
        _yaw = _target.eulerAngles.y;
        _pitch = _resetPitch;
    }

    protected override void LateUpdate()
    {
        if (_target == null)
        {
            return;
        }

        Quaternion rotation = Quaternion.Euler(_pitch, _yaw, 0f);
        Transform camera = Camera.main.transform;
        camera.rotation = rotation;
        camera.position = _target.position - rotation * Vector3.forward * _distance;
    }
}
