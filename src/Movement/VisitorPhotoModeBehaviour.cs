using UnityEngine;

/// <summary>
/// Photo mode flies the camera target alone, the body staying where it is: moves go along the
/// target's own facing, turns keep it level (no roll, pitch within 85 degrees).
/// </summary>
public class VisitorPhotoModeBehaviour : CameraTargetOwnerMoveBehaviour
{
    private const float MoveSpeed = 2f;
    private const float MoveBoostSpeed = 6f;

    public VisitorPhotoModeBehaviour(Transform target) : base(target)
    {
    }

    public override void ApplyMove(Vector3 calculatedDirection, Vector3 rawInputDirection, float accelerationPercent, int acceptDataKey = 0)
    {
        if (!IsAcceptKeyCorrect(acceptDataKey))
        {
            return;
        }

        float speed = MoveSpeed + accelerationPercent * (MoveBoostSpeed - MoveSpeed);
        _targetTransform.position = _targetTransform.position + _targetTransform.TransformDirection(rawInputDirection) * speed * Time.deltaTime;
    }

    public override void ApplyTurn(Quaternion deltaRotation, int acceptDataKey = 0)
    {
        if (!IsAcceptKeyCorrect(acceptDataKey))
        {
            return;
        }

        Vector3 euler = (_targetTransform.rotation * deltaRotation).eulerAngles;
        float pitch = euler.x > 180f ? euler.x - 360f : euler.x;
        _targetTransform.rotation = Quaternion.Euler(Mathf.Clamp(pitch, -85f, 85f), euler.y, 0f);
    }
}
