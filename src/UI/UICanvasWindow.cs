/// <summary>
/// A window of the UI canvas: opening shows its object and closing hides it. It takes input
/// through InputActionsHandler once a subclass registers it.
/// </summary>
public class UICanvasWindow : InputActionsHandler
{
    public bool IsOpened { get; private set; }

    public virtual void OpenWindow()
    {
        IsOpened = true;
        gameObject.SetActive(true);
    }

    public virtual void CloseWindow()
    {
        IsOpened = false;
        gameObject.SetActive(false);
    }
}
