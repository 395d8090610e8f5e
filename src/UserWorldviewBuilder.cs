/*
 * Picks the active worldview strategy from a zoom value and forwards input to it. Zoom at or below
 * _minZoomWorldviewTreshold selects the minimum-zoom view, zoom up to _centerZoomMaxValue selects
 * the center view, and anything above that selects the outer view; zoom input is clamped from 0 to
 * 105% of the center maximum. Initialize must run first, and SetActiveWorldviewBehaviourStrategy
 * must set a current view before input arrives, because the input callbacks use it without a null
 * check. Update runs the active view's OnFrameUpdate every frame.
 */
using System.Linq;
using UnityEngine;

public class UserWorldviewBuilder : InputActionsHandler
{
    [SerializeField] private float _zoomSpeed = 1f;
    [SerializeField] private float _minZoomWorldviewTreshold = 0.5f;
    [SerializeField] private float _centerZoomDefaulValue = 3f;
    [SerializeField] private float _centerZoomMaxValue = 15f;

    [SerializeField] private EWorldviewType _minZoomWorldviewType = EWorldviewType.FirstPerson;
    [SerializeField] private EWorldviewType _centerZoomWorldviewType = EWorldviewType.FreeLookAutorotate;
    [SerializeField] private EWorldviewType _outZoomWorldviewType = EWorldviewType.PhotoMode;

    /// <summary>
    /// Every entry is initialized with the same owner, and views are looked up by
    /// RepresentedWorldview.
    /// </summary>
    [SerializeField] private WorldviewStrategy[] _viewBehaviours;

    private bool _isReactOnInputEnabled = true;

    private float _currentZoom;

    private WorldviewStrategy _currentWorldview;

    private void Update()
    {
        if (_currentWorldview != null)
        {
            _currentWorldview.OnFrameUpdate();
        }
    }

    public void Initialize(ICameraTargetOwner observableObject, InputActionsProvider inputActionsProvider, EInputActionType[] handleActionTypes = null)
    {
        // Registers with the provider first, then gives each view the observed owner.
        Initialize(inputActionsProvider, handleActionTypes);

        foreach (WorldviewStrategy item in _viewBehaviours)
        {
            item.Initialize(observableObject);
        }
    }

    public void SetActiveWorldviewBehaviourStrategy(EWorldviewType worldviewType)
    {
        // Default maps to the center view type.
        EWorldviewType correctWorldviewType = worldviewType == EWorldviewType.Default ? _centerZoomWorldviewType : worldviewType;

        WorldviewStrategy newWorldview = _viewBehaviours.First(behaviour => behaviour.RepresentedWorldview == correctWorldviewType);

        if (newWorldview == null)
        {
            throw new System.Exception(string.Format("Can not find View Behaviour with type {0} \n {1}",correctWorldviewType, worldviewType));
        }

        if (_currentWorldview != null)
        { 
            _currentWorldview.SetActiveStrategyBehaviour(false); 
        }
         
        _currentWorldview = newWorldview;

        
        // The zoom is moved into the new view's range so that a switch made by type still matches
        // the zoom rules. With the defaults, first-person with zoom 3 gets 0, center with 0.3 gets
        // 3, and the outer view with 4 gets 15.75; values already in range stay unchanged.
        if(_currentWorldview.RepresentedWorldview == _minZoomWorldviewType)
        {
            if(_currentZoom > _minZoomWorldviewTreshold)
            {
                _currentZoom = 0;
            }
        }
        else if(_currentWorldview.RepresentedWorldview == _centerZoomWorldviewType)
        {
            if(_currentZoom <= _minZoomWorldviewTreshold)
            {
                _currentZoom = _centerZoomDefaulValue;
            }
        }
        else if(_currentWorldview.RepresentedWorldview == _outZoomWorldviewType)
        {
            if (_currentZoom <= _centerZoomMaxValue)
            {
                _currentZoom = _centerZoomMaxValue + _centerZoomMaxValue * 0.05f;
            }
        }
        else
        {
            // Only the three configured types are accepted.
            throw new System.Exception(string.Format("Unhandled zoom for worldview type: {0}", _currentWorldview));
        }

        _currentWorldview.SetActiveStrategyBehaviour(true);
        _currentWorldview.ApplyZoom(_currentZoom);
    }

    public void SetReactOnInputActive(bool active)
    {
        _isReactOnInputEnabled = active;
    }

    public override void OnZoomDeltaUpdate(float zoomDelta)
    {
        if (!_isReactOnInputEnabled)
        {
            return;
        }

        // The sum is clamped: zoom 0.6 with delta -0.2 and speed 1 gives 0.4, which switches to
        // the minimum-zoom view. The upper limit, 15.75 by default, stays inside the outer view's
        // range.
        _currentZoom = Mathf.Clamp(_currentZoom += zoomDelta * _zoomSpeed, 0f, _centerZoomMaxValue + _centerZoomMaxValue * 0.05f);

        // After a switch, the new view already received ApplyZoom inside
        // SetActiveWorldviewBehaviourStrategy, so it gets the value twice.
        SwitchWorldviewTypeByZoomCahngingIfNeed();

        _currentWorldview.ApplyZoom(_currentZoom);
    }

    public sealed override void OnHorizontalDirectionUpdate(Vector2 direction)
    {
        if (!_isReactOnInputEnabled)
        {
            return;
        }

        _currentWorldview.ApplyHorizontalDirectionChange(direction);
    }

    public sealed override void OnVerticalDirectionUpdate(float direction)
    {
        if (!_isReactOnInputEnabled)
        {
            return;
        }

        _currentWorldview.ApplyVerticalDirectionChange(direction);
    }

    public sealed override void OnLookDeltaUpdate(Vector2 lookDelta)
    {
        if (!_isReactOnInputEnabled)
        {
            return;
        }

        _currentWorldview.ApplyLookChange(lookDelta);
    }

    public sealed override void OnBoostUpdate(bool boostEnabled)
    {
        if (!_isReactOnInputEnabled)
        {
            return;
        }

        _currentWorldview.ApplyBoostChange(boostEnabled);
    }

    public sealed override void OnJump()
    {
        if (!_isReactOnInputEnabled)
        {
            return;
        }

        _currentWorldview.ApplyJump();
    }

    private void SwitchWorldviewTypeByZoomCahngingIfNeed()
    {
        // At the boundaries with default values, exactly 0.5 picks the minimum-zoom view and
        // exactly 15 picks the center view.
        if (_currentZoom <= _minZoomWorldviewTreshold)
        {
            if(_currentWorldview.RepresentedWorldview != _minZoomWorldviewType)
            {
                SetActiveWorldviewBehaviourStrategy(_minZoomWorldviewType);
            }
        }
        else if(_currentZoom > _minZoomWorldviewTreshold  && _currentZoom <= _centerZoomMaxValue)
        {
            if (_currentWorldview.RepresentedWorldview != _centerZoomWorldviewType)
            {
                SetActiveWorldviewBehaviourStrategy(_centerZoomWorldviewType);
            }
        }
        else
        {
            if (_currentWorldview.RepresentedWorldview != _outZoomWorldviewType)
            {
                SetActiveWorldviewBehaviourStrategy(_outZoomWorldviewType);
            }
        }
    }

    public void Destroy()
    {

    }

    public void ResetView()
    {
        // Before any view is chosen, this does nothing.
        if(_currentWorldview != null)
        {
            _currentWorldview.ResetView();
        }
    }


}
