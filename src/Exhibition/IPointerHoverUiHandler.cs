/// <summary>
/// Told whether the pointer is over the UI, so that scene input can be held back meanwhile.
/// </summary>
public interface IPointerHoverUiHandler
{
    void SetPointerOnUIStatus(bool isPointerOnUI);
}
