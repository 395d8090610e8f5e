using UnityEngine;

/// <summary>
/// Flies the visitor (the operator's view): a move is kept, and the turn that follows it each frame
/// hands both to Visitor.OnBodyFly, the raw input's y being the climb.
/// </summary>
public class VisitorFlyMoveBehaviour : CameraTargetOwnerMoveBehaviour
{
    private readonly Visitor _visitor;

    private Vector3 _rawInputDirection;
    private float _accelerationPercent;

    public VisitorFlyMoveBehaviour(Transform target, CharacterController characterController) : base(target)
    {
        _visitor = target.GetComponent<Visitor>();
    }

    public override void ApplyMove(Vector3 calculatedDirection, Vector3 rawInputDirection, float accelerationPercent, int acceptDataKey = 0)
    {
        if (!IsAcceptKeyCorrect(acceptDataKey))
        {
            return;
        }

        _rawInputDirection = rawInputDirection;
        _accelerationPercent = accelerationPercent;
    }

    public override void ApplyTurn(Quaternion deltaRotation, int acceptDataKey = 0)
    {
        if (!IsAcceptKeyCorrect(acceptDataKey))
        {
            return;
        }

        Vector2 sensivity = new Vector2(UserSettings.MouseHorizontalSensivity, UserSettings.MouseVerticalSensivity);
        _visitor.OnBodyFly(new Vector2(_rawInputDirection.x, _rawInputDirection.z), deltaRotation, _accelerationPercent, _rawInputDirection.y, sensivity);
    }
}
