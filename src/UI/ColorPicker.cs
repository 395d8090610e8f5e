using System;
using UnityEngine;

/// <summary>
/// Holds the picked colour and tells listeners when it changes.
/// </summary>
public class ColorPicker : MonoBehaviour
{
    [SerializeField] private Color _color = Color.white;

    public event Action<Color> onColorChanged;

    public Color color
    {
        get { return _color; }
        set
        {
            _color = value;
            onColorChanged?.Invoke(value);
        }
    }
}
