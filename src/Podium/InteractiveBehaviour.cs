using System;
using UnityEngine;

/// <summary>
/// Lets the visitor turn a podium model by dragging it. While blocked (someone else turns it) a
/// drag neither starts nor turns the model.
/// </summary>
public class InteractiveBehaviour : MonoBehaviour, INavigatableObject
{
    private const float DEGREES_PER_DELTA = 0.5f;

    private bool _blocked;
    private bool _navigating;

    public event Action OnStartNavigate;
    public event Action OnEndNavigate;

    public void SetInteractiveBlock(bool blocked)
    {
        _blocked = blocked;
    }

    public void OnNavigationStart()
    {
        if (_blocked)
        {
            return;
        }

        _navigating = true;
        OnStartNavigate?.Invoke();
    }

    public void OnNavigationProcess(Vector2 delta)
    {
        if (!_navigating || _blocked)
        {
            return;
        }

        transform.Rotate(Vector3.up, -delta.x * DEGREES_PER_DELTA);
    }

    public void OnNavigationEnd()
    {
        if (!_navigating)
        {
            return;
        }

        _navigating = false;
        OnEndNavigate?.Invoke();
    }
}
