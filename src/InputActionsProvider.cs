/*
 * Base for input sources that pass each input type on to the handlers registered for it. On the
 * first registration the map is lazily filled with an empty list for every EInputActionType value,
 * and until then every Update* method returns without doing anything. Subclasses read device input
 * and call the protected Update* methods, which call the matching callback on each registered
 * handler in registration order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public abstract class InputActionsProvider : MonoBehaviour
{
    private Dictionary<EInputActionType, List<InputActionsHandler>> _inputActionHandlersMap = new Dictionary<EInputActionType, List<InputActionsHandler>>();
    private bool _isInitialized = false;
    public void RegisterInputHandler(InputActionsHandler inputActionsHandler, EInputActionType[] handleActionTypes)
    {
        if (!_isInitialized)
        {
            Initialize();
        }

        if (handleActionTypes != null && handleActionTypes.Length > 0)
        {
            for (int i = 0; i < handleActionTypes.Length; i++)
            {
                // A handler is added once per entry, so a type listed twice makes it receive each
                // update twice; ResetProvider is the only way to remove handlers.
                _inputActionHandlersMap[handleActionTypes[i]].Add(inputActionsHandler);
            }
        }
    }

    public virtual void ResetProvider()
    {
        // Drops every registration and returns to the uninitialized state, so handlers must
        // register again, and the next registration rebuilds the map.
        _inputActionHandlersMap = new Dictionary<EInputActionType, List<InputActionsHandler>>();
        _isInitialized = false;
    }

    private void Initialize()
    {
        foreach (EInputActionType actionType in Enum.GetValues(typeof(EInputActionType)))
        {
            // Existing lists are kept if the map already holds a key.
            if (!_inputActionHandlersMap.ContainsKey(actionType))
            {
                _inputActionHandlersMap.Add(actionType, new List<InputActionsHandler>());
            }
        }

        _isInitialized = true;
    }

    protected void UpdateHorizontalDirection(Vector2 direction)
    {
        if (!_isInitialized)
        {
            return;
        }

        foreach (InputActionsHandler handler in _inputActionHandlersMap[EInputActionType.HorizontalDirection])
        {
            handler.OnHorizontalDirectionUpdate(direction);
        }
    }

    protected void UpdateVerticalDirection(float direction)
    {
        if (!_isInitialized)
        {
            return;
        }

        foreach (InputActionsHandler handler in _inputActionHandlersMap[EInputActionType.VerticalDirection])
        {
            handler.OnVerticalDirectionUpdate(direction);
        }
    }

    protected void UpdateLookDelta(Vector2 lookDelta)
    {
        if (!_isInitialized)
        {
            return;
        }

        foreach (InputActionsHandler handler in _inputActionHandlersMap[EInputActionType.LookDelta])
        {
            handler.OnLookDeltaUpdate(lookDelta);
        }
    }
    protected void UpdateRawLookDelta(Vector2 lookDelta)
    {
        if (!_isInitialized)
        {
            return;
        }

        foreach (InputActionsHandler handler in _inputActionHandlersMap[EInputActionType.RawLookDelta])
        {
            handler.OnRawLookDeltaUpdate(lookDelta);
        }
    }

    protected void UpdateBoost(bool enabled)
    {
        if (!_isInitialized)
        {
            return;
        }

        foreach (InputActionsHandler handler in _inputActionHandlersMap[EInputActionType.Boost])
        {
            handler.OnBoostUpdate(enabled);
        }
    }

    protected void UpdateZoomDelta(float zoomDelta)
    {
        if (!_isInitialized)
        {
            return;
        }

        foreach (InputActionsHandler handler in _inputActionHandlersMap[EInputActionType.ZoomDelta])
        {
            handler.OnZoomDeltaUpdate(zoomDelta);
        }
    }

    protected void UpdateScrollDelta(float zoomDelta)
    {
        if (!_isInitialized)
        {
            return;
        }

        foreach (InputActionsHandler handler in _inputActionHandlersMap[EInputActionType.ScrollDelta])
        {
            handler.OnScrollDeltaUpdate(zoomDelta);
        }
    }

    protected void UpdateJump(bool jump)
    {
        if (!_isInitialized)
        {
            return;
        }

        foreach (InputActionsHandler handler in _inputActionHandlersMap[EInputActionType.Jump])
        {
            // Handlers get OnJump with no value; the flag passed in is not forwarded.
            handler.OnJump();
        }
    }
}
