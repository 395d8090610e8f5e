using UnityEngine;

/// <summary>
/// Walks the visitor's body on the ground through its character controller and animates it. The
/// body keeps its height except while a jump's arc runs.
/// </summary>
public class VisitorGroundMoveBehaviour : CameraTargetOwnerMoveBehaviour
{
    private const float MoveSpeed = 1f;
    private const float MoveBoostSpeed = 3.5f;
    private const float Gravity = -9.81f;
    private const float JumpHeight = 1f;
    private const float JumpBoostHeight = 1.5f;

    private readonly CharacterController _characterController;
    private readonly Animator _animator;

    private float _accelerationPercent;
    private float _verticalVelocity;
    private float _heightAboveTakeOff;
    private bool _isJumping;

    public VisitorGroundMoveBehaviour(Transform target, CharacterController characterController, Animator animator) : base(target)
    {
        _characterController = characterController;
        _animator = animator;
    }

    /// <summary>
    /// Moves along the flattened calculated direction, as far as the raw input is long (at most 1);
    /// the speed goes from walking to boosted with the acceleration percent.
    /// </summary>
    public override void ApplyMove(Vector3 calculatedDirection, Vector3 rawInputDirection, float accelerationPercent, int acceptDataKey = 0)
    {
        if (!IsAcceptKeyCorrect(acceptDataKey))
        {
            return;
        }

        _accelerationPercent = accelerationPercent;
        Vector3 direction = new Vector3(calculatedDirection.x, 0f, calculatedDirection.z).normalized * Mathf.Clamp(rawInputDirection.magnitude, 0f, 1f);
        float speed = direction == Vector3.zero ? 0f : MoveSpeed + accelerationPercent * (MoveBoostSpeed - MoveSpeed);

        float rise = 0f;
        if (_isJumping)
        {
            _verticalVelocity += Gravity * Time.deltaTime;
            rise = _verticalVelocity * Time.deltaTime;
            if (_heightAboveTakeOff + rise <= 0f)
            {
                rise = -_heightAboveTakeOff;
                _isJumping = false;
            }
            _heightAboveTakeOff += rise;
        }

        _characterController.Move(direction * speed * Time.deltaTime + Vector3.up * rise);
        _animator.SetFloat("Speed", speed);
        _animator.SetFloat("MoveDirectionRelativeForward", rawInputDirection.z);
        _animator.SetFloat("MoveDirectionsRelativeRight", rawInputDirection.x);
    }

    /// <summary>
    /// Turns the body by the yaw of the delta only.
    /// </summary>
    public override void ApplyTurn(Quaternion deltaRotation, int acceptDataKey = 0)
    {
        if (!IsAcceptKeyCorrect(acceptDataKey))
        {
            return;
        }

        float yaw = deltaRotation.eulerAngles.y;
        _targetTransform.rotation = _targetTransform.rotation * Quaternion.Euler(0f, yaw, 0f);
        _animator.SetFloat("RotateAngle", yaw > 180f ? yaw - 360f : yaw);
    }

    /// <summary>
    /// A jump starts only from the ground; a boosted one goes higher.
    /// </summary>
    public override void ApplyJump(int acceptDataKey = 0)
    {
        if (!IsAcceptKeyCorrect(acceptDataKey) || _isJumping)
        {
            return;
        }

        float height = _accelerationPercent > 0.5f ? JumpBoostHeight : JumpHeight;
        _verticalVelocity = (float)System.Math.Sqrt(-2f * Gravity * height);
        _heightAboveTakeOff = 0f;
        _isJumping = true;
    }
}
