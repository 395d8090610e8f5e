using System;

/// <summary>
/// A window that tells its listeners after it has opened or closed.
/// </summary>
public class UICanvasResizableWindow : UICanvasWindow
{
    public event Action AfterOpen;
    public event Action AfterClose;

    public override void OpenWindow()
    {
        base.OpenWindow();
        AfterOpen?.Invoke();
    }

    public override void CloseWindow()
    {
        base.CloseWindow();
        AfterClose?.Invoke();
    }
}
