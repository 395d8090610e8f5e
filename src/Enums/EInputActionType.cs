/// <summary>
/// The input actions that InputActionsProvider fans out to its handlers.
/// </summary>
public enum EInputActionType
{
    HorizontalDirection,
    VerticalDirection,
    LookDelta,
    RawLookDelta,
    Boost,
    ZoomDelta,
    ScrollDelta,
    Jump
}
