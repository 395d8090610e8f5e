/*
 * Drives a first-person view. The input callbacks store the latest move direction, look deltas and
 * boost flag, and OnFrameUpdate, run once per frame, turns that stored state into camera pitch
 * plus owner movement and turning. Boost ramps an acceleration percentage between 0 and 1 over
 * time instead of switching at once. While the owner is sitting, look input rotates only the
 * camera target and no movement is sent, and moving or jumping makes the owner stand up. Yaw
 * deltas are summed between frames and cleared after each frame, so each delta is applied once.
 */
using UnityEngine;


public class FirstPersonWorldview : WorldviewStrategy
{
    [SerializeField] protected float _verticalRotateSpeed = 3.5f;
    [SerializeField] protected float _horizontalRotateSpeed = 3.5f;

    [SerializeField] protected float _vericalAngleBottomTreshold = -40f;
    [SerializeField] protected float _vericalAngleTopTreshold = 45f;

    [SerializeField] protected float _boostMultiplayer = 3f;

    [SerializeField] protected bool _invertY = true;

    protected float _verticalAngle;
    protected float _horizontalAngle;
    /// <summary>
    /// Sum of yaw deltas since the last frame; OnFrameUpdate passes it to ApplyTurn and then sets
    /// it back to 0.
    /// </summary>
    protected float _accumulatedHorizontalAngleDelta;

    protected Vector3 _currenInputDirection = Vector3.zero;

    protected bool _boostEnabled;

    protected float _accelerationPercent;

    protected ISitable _targetOwnerAsSitable;

    protected override void ResetParameters()
    {
        _verticalAngle = 0f;
        _horizontalAngle = 0f;
        _currenInputDirection = Vector3.zero;
        _accumulatedHorizontalAngleDelta = 0f;
        _boostEnabled = false;
        _accelerationPercent = 0f;
        // The owner is expected to implement ISitable, because IsSitting is later read through
        // this reference without a null check.
        _targetOwnerAsSitable = _cameraTargetOwner as ISitable;
    }

    public override void OnFrameUpdate()
    {
        if (_boostEnabled)
        {
            // With _boostMultiplayer 3 and a 0.02 s frame the percentage grows by 0.06 per frame
            // and reaches 1 after about 17 frames; releasing boost lowers it at the same rate down
            // to 0.
            _accelerationPercent += Time.deltaTime * _boostMultiplayer;
            if (_accelerationPercent > 1f)
            {
                _accelerationPercent = 1f;
            }
        }
        else
        {
            _accelerationPercent -= Time.deltaTime * _boostMultiplayer;
            if (_accelerationPercent < 0f)
            {
                _accelerationPercent = 0f;
            }
        }

        // Input is in the owner's local axes, so (0,0,1) becomes the owner's current forward.
        Vector3 calculatedDirection = _cameraTargetOwner.Owner.TransformDirection(_currenInputDirection);

        if (_targetOwnerAsSitable.IsSitting)
        {
            // While seated, pitch is set in world space and yaw in the target's local space from
            // _horizontalAngle, so the player can look around without turning the owner.
            _cameraTargetOwner.CameraTarget.rotation = Quaternion.Euler(_verticalAngle, _cameraTargetOwner.CameraTarget.rotation.eulerAngles.y, _cameraTargetOwner.CameraTarget.rotation.eulerAngles.z);
            _cameraTargetOwner.CameraTarget.localRotation = Quaternion.Euler(_cameraTargetOwner.CameraTarget.localRotation.eulerAngles.x, _horizontalAngle, _cameraTargetOwner.CameraTarget.localRotation.eulerAngles.z);
        }
        else
        {
            _cameraTargetOwner.CameraTarget.rotation = Quaternion.Euler(_verticalAngle, _cameraTargetOwner.CameraTarget.rotation.eulerAngles.y, _cameraTargetOwner.CameraTarget.rotation.eulerAngles.z);
            _cameraTargetOwner.OwnerMoveBehaviour.ApplyMove(calculatedDirection, _currenInputDirection, _accelerationPercent);
            _cameraTargetOwner.OwnerMoveBehaviour.ApplyTurn(Quaternion.Euler(0f, _accumulatedHorizontalAngleDelta, 0f));
        }

        // Cleared in both branches, so yaw gathered while seated is never applied as a turn after
        // standing up.
        _accumulatedHorizontalAngleDelta = 0f;
    }

    public override void ApplyHorizontalDirectionChange(Vector2 direction)
    {
        _currenInputDirection = new Vector3(direction.x, 0f, direction.y);

        if (_targetOwnerAsSitable.IsSitting && direction != Vector2.zero)
        {
            _targetOwnerAsSitable.StandUp();
        }
    }

    public override void ApplyLookChange(Vector2 value)
    {
        // Pitch moves only part of the way toward its clamped target on each call. With
        // _verticalAngle 0, value.y 10 and _invertY on, the target is -10; with a 0.02 s frame and
        // speed 3.5, the result is LerpAngle(0, -10, 0.07) = -0.7.
        float currentVerticalAngle = _verticalAngle + value.y * (_invertY ? -1 : 1);
        currentVerticalAngle = ClampAngle(currentVerticalAngle, _vericalAngleBottomTreshold, _vericalAngleTopTreshold);

        _verticalAngle = Mathf.LerpAngle(_verticalAngle, currentVerticalAngle, Time.deltaTime * _verticalRotateSpeed);

        // Raw yaw is summed for this frame's turn, while _horizontalAngle is smoothed like pitch
        // and used only for the seated camera.
        float newAccumulatedHorizontalAngle = _accumulatedHorizontalAngleDelta + value.x;
        _accumulatedHorizontalAngleDelta = ClampAngle(newAccumulatedHorizontalAngle, -360, 360);

        float currentHorizontaAngle = _horizontalAngle + value.x;
        currentHorizontaAngle = ClampAngle(currentHorizontaAngle, -360, 360);

        _horizontalAngle = Mathf.LerpAngle(_horizontalAngle, currentHorizontaAngle, Time.deltaTime * _horizontalRotateSpeed);
    }

    public sealed override void ApplyBoostChange(bool enabled)
    {
        _boostEnabled = enabled;
    }

    public override void ApplyJump()
    {
        if (_targetOwnerAsSitable.IsSitting)
        {
            _targetOwnerAsSitable.StandUp();
            return;
        }
        _cameraTargetOwner.OwnerMoveBehaviour.ApplyJump();
    }


    /// <summary>
    /// Zoom has no effect in this view.
    /// </summary>
    public override void ApplyZoom(float value) { }

    /// <summary>
    /// Wraps the value by at most one full turn and then clamps it to the range; for example, -370
    /// becomes -10 before clamping.
    /// </summary>
    protected float ClampAngle(float lfAngle, float lfMin, float lfMax)
    {
        if (lfAngle < -360)
        {
            lfAngle += 360;
        }
        if (lfAngle > 360)
        {
            lfAngle -= 360;
        }
        return Mathf.Clamp(lfAngle, lfMin, lfMax);
    }

}
