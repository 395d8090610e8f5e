/*
 * Turns mouse and keyboard callbacks from Unity's Input System into updates for registered
 * handlers, and also handles pointing at world objects. Flags can block move, boost and jump. Look
 * deltas are forwarded only while the look-interact input is held, and go to an INavigatableObject
 * instead when that press began on one. The last pointer position stored by OnLookPosition feeds
 * every raycast for hover, click, right click and navigation. Hover notifications run only while
 * look-interact is not held, and SetPointerOnUIStatus suppresses most pointer handling while the
 * pointer is over UI.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

public sealed class PCInputActionsProvider : InputActionsProvider, IPointerHoverUiHandler
{
    [SerializeField] private LayerMask _raycastMask;

    [SerializeField] private float _mouseScrollSpeed;

    /// <summary>
    /// Starts with an empty handler, so Invoke always has a subscriber.
    /// </summary>
    public event Action<RaycastHit> RightClickEvent = (RaycastHit h) => { };

    private float _verticalMouseSensivity = 1f;
    private float _horizontalMouseSensivity = 1f;

    private bool _isLookInteractable;

    private Vector2 _currentMousePosition;

    private bool _isPointerOnUI;

    private bool _isPlayerMoveBlocked;
    private bool _isPlayerJumpBlocked;

    private INavigatableObject _currentNavigating;
    private ILookObject _currentLookObject;

    public void SetPointerOnUIStatus(bool isOnUI)
    {
        _isPointerOnUI = isOnUI;
    }
    public void SetPlayerMoveBlocking(bool value)
    {
        _isPlayerMoveBlocked = value;
    }
    public void SetPlayerJumpBlocking(bool value)
    {
        _isPlayerJumpBlocked = value;
    }

    public void OnHorizontalDirection(InputAction.CallbackContext context)
    {
        if (_isPlayerMoveBlocked)
        {
            return;
        }
        UpdateHorizontalDirection(context.ReadValue<Vector2>());
    }

    public void OnVerticalDirection(InputAction.CallbackContext context)
    {
        if (_isPlayerMoveBlocked)
        {
            return;
        }
        UpdateVerticalDirection(context.ReadValue<float>());
    }

    public void OnLookDelta(InputAction.CallbackContext context)
    {
        // Over UI, deltas are dropped unless a look-interact press is already in progress.
        if (_isPointerOnUI && !_isLookInteractable)
        {
            return;
        }

        Vector2 lookDelta = context.ReadValue<Vector2>();

        // Both sensitivities start at 1; a delta of (4,2) with horizontal sensitivity 0.5 becomes
        // (2,2).
        Vector2 processedLookDelta = new Vector2(lookDelta.x * _horizontalMouseSensivity, lookDelta.y * _verticalMouseSensivity);

        // Outside a look-interact press, nothing is forwarded.
        if (_isLookInteractable)
        {
            if (_currentNavigating != null)
            {
                _currentNavigating.OnNavigationProcess(processedLookDelta);
                return;
            }

            UpdateLookDelta(processedLookDelta);
        }
    }

    public void OnRawLookDelta(InputAction.CallbackContext context)
    {
        // Raw deltas skip the UI and look-interact checks and are always forwarded, scaled the
        // same way.
        Vector2 rawLookDelta = context.ReadValue<Vector2>();

        Vector2 processedRawLookDelta = new Vector2(rawLookDelta.x * _horizontalMouseSensivity, rawLookDelta.y * _verticalMouseSensivity);

        UpdateRawLookDelta(processedRawLookDelta);
    }

    public void OnLookPosition(InputAction.CallbackContext context)
    {
        // Moving onto UI ends any hover; while look-interact is held, the position is still stored
        // so later raycasts use it.
        if (_isPointerOnUI)
        {
            if (_currentLookObject != null)
            {
                _currentLookObject.OnLocalUserEndLook();
                _currentLookObject = null;
            }
            if (!_isLookInteractable)
            {
                return;
            }
        }

        _currentMousePosition = context.ReadValue<Vector2>();

        if (!_isLookInteractable)
        {
            // Hover detection only runs when not dragging and reaches 10 units.
            if(Physics.Raycast(Camera.main.ScreenPointToRay(_currentMousePosition), out RaycastHit hit, 10f, _raycastMask))
            {
                if (hit.collider.gameObject.TryGetComponent(out ILookObject lookObject))
                {
                    if (_currentLookObject == null)
                    {
                        _currentLookObject = lookObject;
                        _currentLookObject.OnLocalUserStartLook();
                        return;
                    }
                    if(_currentLookObject == lookObject)
                    {
                        lookObject.OnLocalUserLook();
                        return;
                    }
                    _currentLookObject.OnLocalUserEndLook();
                    _currentLookObject = lookObject;
                    _currentLookObject.OnLocalUserStartLook();
                    return;
                }
            }

            // The ray hit nothing or something without ILookObject, so the previous look ends.
            if(_currentLookObject != null)
            {
                _currentLookObject.OnLocalUserEndLook();
                _currentLookObject = null;
            }
        }
    }

    public void OnBoost(InputAction.CallbackContext context)
    {
        if (_isPlayerMoveBlocked)
        {
            return;
        }
        // Started is ignored; Performed turns boost on and Canceled turns it off.
        switch (context.phase)
        {
            case InputActionPhase.Performed:
                {
                    UpdateBoost(true);
                    break;
                }
            case InputActionPhase.Canceled:
                {
                    UpdateBoost(false);
                    break;
                }
        }
    }

    public void OnJump(InputAction.CallbackContext context)
    {
        if (_isPlayerMoveBlocked || _isPlayerJumpBlocked)
        {
            return;
        }

        if (context.phase == InputActionPhase.Performed)
        {
            UpdateJump(true);
        }
    }

    public void OnZoom(InputAction.CallbackContext context)
    {
        if(_isPointerOnUI)
        {
            return;
        }

        float zoomDelta = context.ReadValue<Vector2>().y;

        // Only the sign of the wheel value is kept. With speed 10 and a 0.02 s frame, y 120
        // becomes -0.2 and y -120 becomes 0.2, so scrolling up gives a negative delta.
        zoomDelta = zoomDelta == 0 ? 0 : _mouseScrollSpeed * Time.deltaTime * (zoomDelta / Mathf.Abs(zoomDelta)) * -1;

        UpdateZoomDelta(zoomDelta);
    }

    public void OnScroll(InputAction.CallbackContext context)
    {
        float zoomDelta = context.ReadValue<Vector2>().y;

        // Same conversion as OnZoom, but it is sent even over UI and goes to ScrollDelta handlers.
        zoomDelta = zoomDelta == 0 ? 0 : _mouseScrollSpeed * Time.deltaTime * (zoomDelta / Mathf.Abs(zoomDelta)) * -1;

        UpdateScrollDelta(zoomDelta);
    }


    public void OnClick(InputAction.CallbackContext context)
    {
        // Clicks act on release, at the last stored pointer position, up to 30 units away.
        if(context.phase != InputActionPhase.Canceled)
        {
            return;
        }

        if (_isPointerOnUI)
        {
            return;
        }

        if (Physics.Raycast(Camera.main.ScreenPointToRay(_currentMousePosition), out RaycastHit hit, 30f, _raycastMask))
        {
            if (hit.collider.gameObject.TryGetComponent(out IClickableObject clickableObject))
            {
                clickableObject.OnLocalUserClick();
            }
        }
    }

    public void OnRightClick(InputAction.CallbackContext context)
    {
        if (context.phase != InputActionPhase.Canceled)
        {
            return;
        }

        if (_isPointerOnUI)
        {
            return;
        }

        // Right clicks reach 50 units and report any hit to RightClickEvent listeners, whatever
        // the hit object is.
        if (Physics.Raycast(Camera.main.ScreenPointToRay(_currentMousePosition), out RaycastHit hit, 50f, _raycastMask))
        {
            RightClickEvent.Invoke(hit);
        }
    }

    public void OnLookInteractable(InputAction.CallbackContext context)
    {
        // Once a press is in progress the UI check no longer applies, so the release is still
        // handled over UI.
        if(_isPointerOnUI && !_isLookInteractable)
        {
            return;
        }

        switch (context.phase)
        {
            case InputActionPhase.Started:
                {
                    // Look-interact starts even when no navigatable object is hit; in that case
                    // deltas go to UpdateLookDelta.
                    if (Physics.Raycast(Camera.main.ScreenPointToRay(_currentMousePosition), out RaycastHit hit, 30f, _raycastMask))
                    {
                        if (hit.collider.gameObject.TryGetComponent(out INavigatableObject navigatable))
                        {
                            _currentNavigating = navigatable;
                            _currentNavigating.OnNavigationStart();
                        }
                    }
                
                    _isLookInteractable = true;
                    break;
                }
            case InputActionPhase.Canceled:
                {
                    if(_currentNavigating != null)
                    {
                        _currentNavigating.OnNavigationEnd();
                        _currentNavigating = null;
                    }

                    _isLookInteractable = false;
                    break;
                }
        }
    }

    public void OnSensivityVerticalChanged(float value)
    {
        _verticalMouseSensivity = value;
    }

    public void OnSensivityHorizontalChanged(float value)
    {
        _horizontalMouseSensivity = value;
    }

    public sealed override void ResetProvider()
    {
        // Clears the blocks and drops the current hover and navigation targets without calling
        // their end callbacks.
        base.ResetProvider();
        _isPlayerJumpBlocked = false;
        _isPlayerMoveBlocked = false;
        _isPointerOnUI = false;
        _isLookInteractable = false;
        _currentNavigating = null;
        _currentLookObject = null;
    }



}
