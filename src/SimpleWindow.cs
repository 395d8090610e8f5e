/*
 * Maps a single bool onto the base window's open and close calls.
 */
using UnityEngine;

public class SimpleWindow : UICanvasWindow
{
    public void SetActiveWindow(bool value)
    {
        if (value)
        {
            OpenWindow();
        } else
        {
            CloseWindow();
        }
    }
}
