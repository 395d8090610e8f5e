/*
 * Base for the component that actually moves and turns the camera target's owner. Worldview
 * strategies call ApplyMove, ApplyTurn and ApplyJump on it. Implementations can use
 * IsAcceptKeyCorrect to act only on calls whose key matches the stored key, which defaults to 0.
 */
using UnityEngine;

public abstract class CameraTargetOwnerMoveBehaviour
{
    protected Transform _targetTransform;
    protected int _keyForAcceptInputData = 0;


    public CameraTargetOwnerMoveBehaviour(Transform targetTransform)
    {
        _targetTransform = targetTransform;

    }


    public void SetKeyForAcceptData(int value)
    {
        _keyForAcceptInputData = value;
    }

    public void SetKeyForAcceptDataToDefault()
    {
        _keyForAcceptInputData = 0;
    }

    public abstract void ApplyMove(Vector3 calculatedDirection, Vector3 rawInputDirection, float accelerationPercent, int acceptDataKey = 0);

    public abstract void ApplyTurn(Quaternion deltaRotation, int acceptDataKey = 0);

    public virtual void ApplyJump(int acceptDataKey = 0) { }

    protected bool IsAcceptKeyCorrect(int acceptDataKey)
    {
        return acceptDataKey == _keyForAcceptInputData;
    }
}
