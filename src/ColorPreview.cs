/*
 * Mirrors a ColorPicker's color onto a Graphic: it copies the color once on Start, then updates it
 * on every onColorChanged event.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorPreview : MonoBehaviour
{
    public Graphic previewGraphic;
    public ColorPicker colorPicker;
    void Start()
    {
        previewGraphic.color = colorPicker.color;
        colorPicker.onColorChanged += OnColorChanged;
    }

    public void OnColorChanged(Color c)
    {
        previewGraphic.color = c;
    }

    private void OnDestroy()
    {
        // The null check skips unsubscribing when the picker is already gone.
        if (colorPicker != null)
        {
            colorPicker.onColorChanged -= OnColorChanged;
        }
    }

}
