using System;
using System.IO;
using Newtonsoft.Json;
using I2.Loc;
using UnityEngine;

/// <summary>
/// The visitor's settings. Each value is applied where it acts as soon as it is set; those that
/// SettingsHolder has a field for are saved to a file and read back on the next run. The audio
/// devices are not saved, since the device list can differ between runs.
/// </summary>
public static class UserSettings
{
    private const string FILE_NAME = "user-settings.json";

    private static readonly SettingsHolder _holder = Load();
    private static string _audioInput = ICommunicationProvider.DefaultInputDeviceName;
    private static string _audioOutput = ICommunicationProvider.DefaultOutputDeviceName;

    public static string Language
    {
        get { return _holder.language; }
        set
        {
            _holder.language = value;
            LocalizationManager.CurrentLanguage = value;
            Save();
        }
    }

    public static string AudioInput
    {
        get { return _audioInput; }
        set
        {
            _audioInput = value;
            CommunicationProvider?.SetAudioInputDevice(value);
        }
    }

    public static string AudioOutput
    {
        get { return _audioOutput; }
        set
        {
            _audioOutput = value;
            CommunicationProvider?.SetAudioOutputDevice(value);
        }
    }

    public static float EnviromentVolume
    {
        get { return _holder.audio_enviroment_volume; }
        set
        {
            _holder.audio_enviroment_volume = value;
            AudioListener.volume = value;
            Save();
        }
    }

    public static string GraphicQuality
    {
        get { return _holder.graphic_quality; }
        set
        {
            _holder.graphic_quality = value;
            ApplyQuality(value);
            Save();
        }
    }

    public static float MouseHorizontalSensivity
    {
        get { return _holder.mouse_sensivity_horizontal; }
        set
        {
            _holder.mouse_sensivity_horizontal = value;
            LanrolinApplication.Instance.InputProvider.OnSensivityHorizontalChanged(value);
            Save();
        }
    }

    public static float MouseVerticalSensivity
    {
        get { return _holder.mouse_sensivity_vertical; }
        set
        {
            _holder.mouse_sensivity_vertical = value;
            LanrolinApplication.Instance.InputProvider.OnSensivityVerticalChanged(value);
            Save();
        }
    }

    /// <summary>
    /// Null outside an exhibition; the device is then only stored.
    /// </summary>
    private static ICommunicationProvider CommunicationProvider
    {
        get
        {
            ExhibitionBehaviour exhibition = Singleton<ExhibitionBehaviour>.Instance;
            return exhibition != null ? exhibition.CommunicationProvider : null;
        }
    }

    private static string FilePath => Path.Combine(Application.persistentDataPath, FILE_NAME);

    /// <summary>
    /// The stored values act from the start of a run; the mouse sensitivities are applied by
    /// LanrolinApplication once its input provider is there.
    /// </summary>
    private static SettingsHolder Load()
    {
        SettingsHolder holder = File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<SettingsHolder>(File.ReadAllText(FilePath))
            : new SettingsHolder { audio_enviroment_volume = 1f, mouse_sensivity_horizontal = 1f, mouse_sensivity_vertical = 1f };
        if (holder.language != null)
        {
            LocalizationManager.CurrentLanguage = holder.language;
        }

        AudioListener.volume = holder.audio_enviroment_volume;
        ApplyQuality(holder.graphic_quality);
        return holder;
    }

    /// <summary>
    /// A name that is not a quality level (none stored yet) leaves the level as it is.
    /// </summary>
    private static void ApplyQuality(string name)
    {
        int level = Array.IndexOf(QualitySettings.names, name);
        if (level >= 0)
        {
            QualitySettings.SetQualityLevel(level);
        }
    }

    private static void Save()
    {
        File.WriteAllText(FilePath, JsonConvert.SerializeObject(_holder));
    }
}
