/*
 * Serializable plain data holder with five public fields: two strings and three floats.
 */
using System;
using UnityEngine;

[Serializable]
public class SettingsHolder
{
    public string language;
    public float audio_enviroment_volume;
    public string graphic_quality;
    public float mouse_sensivity_horizontal;
    public float mouse_sensivity_vertical;
}
