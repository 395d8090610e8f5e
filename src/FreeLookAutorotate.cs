/*
 * Drives a third-person free-look view in which movement follows the camera and the owner turns to
 * face its direction of travel. The input callbacks store the move direction and boost flag, while
 * look input goes straight to the FreeLookCameraManager. OnFrameUpdate turns the stored state into
 * ApplyMove and ApplyTurn calls on the owner's move behaviour, ramping acceleration as the
 * first-person view does.
 */
using UnityEngine;

public class FreeLookAutorotate : WorldviewStrategy
{
    [SerializeField] protected float _boostMultiplayer = 3f;

    private Vector3 _currenInputDirection = Vector3.zero;

    private bool _boostEnabled;

    private float _accelerationPercent;

    private FreeLookCameraManager _freeLookCameraManager;

    protected ISitable _targetOwnerAsSitable;

    protected override void ResetParameters()
    {
        // Null unless the assigned camera manager is a FreeLookCameraManager, and ApplyLookChange
        // relies on it being set.
        _freeLookCameraManager = _cameraManager as FreeLookCameraManager;

        _currenInputDirection = Vector3.zero;
        _boostEnabled = false;
        _accelerationPercent = 0f;
        _targetOwnerAsSitable = _cameraTargetOwner as ISitable;
    }

    public override void OnFrameUpdate()
    {
        //If owner sitting - no calculations will be aplied
        if (_targetOwnerAsSitable.IsSitting)
        {
            // Returning here also leaves the acceleration percentage unchanged until the owner
            // stands.
            return;
        }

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

        //Calculate move direction based on input relative to the camera
        Vector3 calculatedDirection = Camera.main.transform.TransformDirection(_currenInputDirection);

        int movingFlag = _currenInputDirection == Vector3.zero ? 0 : 1;


        // The behaviour receives only a forward flag (0,0,1) while any direction is held, so the
        // raw input it sees is forward-only whichever key is pressed; the real direction is in
        // calculatedDirection.
        _cameraTargetOwner.OwnerMoveBehaviour.ApplyMove(calculatedDirection, new Vector3(0f, 0f, movingFlag), _accelerationPercent);

        //Calculate new angle for turn delta based on input direction rotation
        float newAngle = 0f;
        if (_currenInputDirection != Vector3.zero)
        {
            // The turn delta is the desired yaw minus the owner's current yaw. Camera-relative
            // travel at yaw 90 with the owner at 30 gives a 60-degree turn; with no input the
            // delta is 0 and the owner keeps its heading.
            newAngle = Quaternion.LookRotation(calculatedDirection.normalized, _cameraTargetOwner.Owner.up).eulerAngles.y - _cameraTargetOwner.Owner.eulerAngles.y;
        }

        _cameraTargetOwner.OwnerMoveBehaviour.ApplyTurn(Quaternion.Euler(0f, newAngle, 0f));
    }

    public override void ApplyHorizontalDirectionChange(Vector2 direction)
    {
        _currenInputDirection = new Vector3(direction.x, 0, direction.y);

        if (_targetOwnerAsSitable.IsSitting && direction != Vector2.zero)
        {
            _targetOwnerAsSitable.StandUp();
        }
    }

    public override void ApplyLookChange(Vector2 value)
    {
        _freeLookCameraManager.ApplyLookDirection(value);
    }

    public override void ApplyBoostChange(bool enabled)
    {
        _boostEnabled = enabled;
    }

    public override void ApplyJump()
    {
        // Jumping while seated only stands the owner up and does not jump.
        if (_targetOwnerAsSitable.IsSitting)
        {
            _targetOwnerAsSitable.StandUp();
            return;
        }
        _cameraTargetOwner.OwnerMoveBehaviour.ApplyJump();
    }
}
