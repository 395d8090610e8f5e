/*
 * A variant of the first-person view that moves and turns the owner on all three axes, with no
 * sitting handling and no separate camera pitch. Pitch and yaw deltas are both summed between
 * frames and sent together as one turn, and vertical input sets the up/down part of the move
 * direction.
 */
using UnityEngine;

public class OperatorWorldview : FirstPersonWorldview
{
    protected float _accumulatedVerticalAngleDelta;

    public override void OnFrameUpdate()
    {
        if (_boostEnabled)
        {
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

        Vector3 calculatedDirection = _cameraTargetOwner.Owner.TransformDirection(_currenInputDirection);

        _cameraTargetOwner.OwnerMoveBehaviour.ApplyMove(calculatedDirection, _currenInputDirection, _accelerationPercent);
        // Pitch and yaw reach the owner as a single rotation, and both sums are then cleared so
        // each delta is applied once.
        _cameraTargetOwner.OwnerMoveBehaviour.ApplyTurn(Quaternion.Euler(_accumulatedVerticalAngleDelta, _accumulatedHorizontalAngleDelta, 0f));

        _accumulatedHorizontalAngleDelta = 0f;
        _accumulatedVerticalAngleDelta = 0f;

    }

    public override void ApplyLookChange(Vector2 value)
    {
        // Pitch deltas accumulate between frames, as yaw deltas do.
        float newAccumulatedVerticalAngle = _accumulatedVerticalAngleDelta + value.y * (_invertY ? -1 : 1);
        _accumulatedVerticalAngleDelta = ClampAngle(newAccumulatedVerticalAngle, -360f, 360f);

        float newAccumulatedHorizontalAngle = _accumulatedHorizontalAngleDelta + value.x;
        _accumulatedHorizontalAngleDelta = ClampAngle(newAccumulatedHorizontalAngle, -360, 360);
    }

    public override void ApplyVerticalDirectionChange(float direction)
    {
        // Vertical and horizontal input arrive separately, so each setter keeps the other's
        // components; with (1,0,1) stored, vertical 1 gives (1,1,1).
        _currenInputDirection = new Vector3(_currenInputDirection.x, direction, _currenInputDirection.z);
    }

    public override void ApplyHorizontalDirectionChange(Vector2 direction)
    {
        _currenInputDirection = new Vector3(direction.x, _currenInputDirection.y, direction.y);
    }
}
