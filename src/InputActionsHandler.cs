/*
 * Base for components that receive input updates from an InputActionsProvider. Subclasses call
 * Initialize to register for the action types listed in the inspector, optionally extended with
 * extra types, and override the virtual On* callbacks they need; the rest do nothing.
 */
using UnityEngine;

public abstract class InputActionsHandler : MonoBehaviour
{
   [SerializeField] private EInputActionType[] HandlableInputActions;

    protected void Initialize(InputActionsProvider inputActionsProvider, EInputActionType[] handleActionTypes = null)
    {
        if (handleActionTypes != null)
        {
            // Inspector types come first, so [LookDelta] merged with [Jump, Boost] gives
            // [LookDelta, Jump, Boost], and the merged array replaces the serialized field.
            EInputActionType[] mergedArray = new EInputActionType[(HandlableInputActions != null ? HandlableInputActions.Length : 0) + handleActionTypes.Length];

            if(HandlableInputActions != null && HandlableInputActions.Length > 0)
            {
                int offset = 0;
                System.Array.Copy(HandlableInputActions, 0, mergedArray, offset, HandlableInputActions.Length);
                offset += HandlableInputActions.Length;
                System.Array.Copy(handleActionTypes, 0, mergedArray, offset, handleActionTypes.Length);
                HandlableInputActions = mergedArray;
            }
            else
            {
                HandlableInputActions = handleActionTypes;
            }
        }

        // Registration happens even when no types are given, which still initializes the
        // provider's map.
        inputActionsProvider.RegisterInputHandler(this, HandlableInputActions);
    }

    public virtual void OnHorizontalDirectionUpdate(Vector2 direction) { }
    public virtual void OnVerticalDirectionUpdate(float direction) { }

    public virtual void OnLookDeltaUpdate(Vector2 lookDelta) { }
    public virtual void OnRawLookDeltaUpdate(Vector2 lookDelta) { }

    public virtual void OnZoomDeltaUpdate(float zoomDelta) { }
    public virtual void OnScrollDeltaUpdate(float zoomDelta) { }

    public virtual void OnBoostUpdate(bool boost) { }
    public virtual void OnJump() { }
}
