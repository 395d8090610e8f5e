/*
 * Builds a tabbed settings window whose controls write their values into UserSettings. Initialize
 * must run first, because it stores the parent UI and the communication provider and hooks
 * AfterOpen. It then fills and wires each tab's controls: language, audio devices and volume,
 * graphics quality, and mouse sensitivity. Each time the window opens, UpdateView moves the
 * controls back to the stored settings without firing their listeners. Those listeners are the
 * only path from the controls back into UserSettings.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Lanrolin;

public class SettingsWindow : UICanvasResizableWindow
{
    [Header("COMMON")]
    [SerializeField] private GameObject _commonTab;

    [SerializeField] private TMP_Dropdown _languageDropdown;

    [Header("AUDIO")]
    [SerializeField] private GameObject _audioTab;

    [SerializeField] private TMP_Dropdown _audioInputDropdown;
    [SerializeField] private TMP_Dropdown _audioOutputDropdown;
    [SerializeField] private Slider _enviromentSoundVolumeSlider;

    [Header("GRAPHIC")]
    [SerializeField] private GameObject _graphicTab;

    [SerializeField] private TMP_Dropdown _graphicQualityDropdown;

    [Header("CONTROLS")]
    [SerializeField] private GameObject _controlsTab;

    [SerializeField] private Slider _mouseVerticalSensivitySlider;
    [SerializeField] private Slider _mouseHorizontalSensivitySlider;


    private event Action<float> _mouseVerticalSensivityChanged = v => { };
    private event Action<float> _mouseHorizontalSensivityChanged = v => { };

    private ICommunicationProvider _communicationProvider;
    private ExhibitionUI _parentUI;

    /// <summary>
    /// The provider must be set before InitAudioSettingsWindow runs, because that step reads the
    /// device lists from it straight away.
    /// </summary>
    public void Initialize(ExhibitionUI parent, ICommunicationProvider communicationProvider)
    {
        _parentUI = parent;
        _communicationProvider = communicationProvider;
        // Every later open re-syncs the controls through UpdateView, so values changed elsewhere
        // show up on the next open.
        AfterOpen += SettingsWindow_AfterOpen;
        InitCommonSettingsWindow();
        InitAudioSettingsWindow();
        InitGraphicSettingsWindow();
        InitControlsSettingsWindow();
    }

    /// <summary>
    /// Unhooks AfterOpen and swaps both events for empty lambdas, so handlers added earlier are no
    /// longer held through this window.
    /// </summary>
    protected void OnDestroy()
    {
        AfterOpen -= SettingsWindow_AfterOpen;
        _mouseVerticalSensivityChanged = v => { };
        _mouseHorizontalSensivityChanged = v => { };
    }

    /// <summary>
    /// Closing goes through the parent UI rather than CloseWindow, so the parent keeps track of
    /// whether this window is active.
    /// </summary>
    public void OnCloseCLick()
    {
        _parentUI.SetActiveSettingsWindow(false);
    }

    /// <summary>
    /// Each tab handler takes a toggle's bool and shows or hides the matching tab content with it.
    /// </summary>
    public void OnCommonTabValueChanged(bool opened)
    {
        _commonTab.SetActive(opened);
    }

    public void OnAudioTabValueChanged(bool opened)
    {
        _audioTab.SetActive(opened);
    }

    public void OnGraphicTabValueChanged(bool opened)
    {
        _graphicTab.SetActive(opened);
    }

    public void OnControlsTabValueChanged(bool opened)
    {
        _controlsTab.SetActive(opened);
    }

    private void SettingsWindow_AfterOpen()
    {
        UpdateView();
    }

    private void InitCommonSettingsWindow()
    {
        // Clearing listeners first keeps a repeated Initialize from stacking handlers. The
        // language options are not filled here, so they come from the dropdown as set up in the
        // scene.
        _languageDropdown.onValueChanged.RemoveAllListeners();
        _languageDropdown.onValueChanged.AddListener(delegate (int languageNum)
        {
            // The option's text is stored rather than its index, and UpdateView later looks the
            // option up by that same text.
            UserSettings.Language = _languageDropdown.options[languageNum].text;
        });
    }

    private void InitAudioSettingsWindow()
    {
        _audioInputDropdown.onValueChanged.RemoveAllListeners();
        _audioInputDropdown.ClearOptions();
        // Options are the device names in the provider's order, so a dropdown index matches a
        // position in AvailableDevices.
        _audioInputDropdown.AddOptions(_communicationProvider.AvaliableInputAudioDevices.AvailableDevices.Select(device => device.Name).ToList());
        TMP_Dropdown.OptionData inputDevice = _audioInputDropdown.options.Find(option => option.text == _communicationProvider.AvaliableInputAudioDevices.ActiveDevice);
        // When the active device's name is not among the options, the value is set to -1 rather
        // than to a real entry.
        _audioInputDropdown.value = inputDevice != null ? _audioInputDropdown.options.IndexOf(inputDevice) : -1;

        // The listener is added after the value is set, so filling in the starting selection does
        // not write into UserSettings.
        _audioInputDropdown.onValueChanged.AddListener(delegate (int deviceNum)
        {
            UserSettings.AudioInput = _audioInputDropdown.options[deviceNum].text;
        });

        _audioOutputDropdown.onValueChanged.RemoveAllListeners();
        _audioOutputDropdown.ClearOptions();
        _audioOutputDropdown.AddOptions(_communicationProvider.AvaliableOutputAudioDevices.AvailableDevices.Select(device => device.Name).ToList());
        TMP_Dropdown.OptionData outputDevice = _audioOutputDropdown.options.Find(option => option.text == _communicationProvider.AvaliableOutputAudioDevices.ActiveDevice);
        _audioOutputDropdown.value = outputDevice != null ? _audioOutputDropdown.options.IndexOf(outputDevice) : -1;

        _audioOutputDropdown.onValueChanged.AddListener(delegate (int deviceNum)
        {
            UserSettings.AudioOutput = _audioOutputDropdown.options[deviceNum].text;
        });

        // The slider starts from the live listener volume, but UpdateView later overrides it with
        // UserSettings.EnviromentVolume.
        _enviromentSoundVolumeSlider.value = AudioListener.volume;
        _enviromentSoundVolumeSlider.onValueChanged.RemoveAllListeners();
        _enviromentSoundVolumeSlider.onValueChanged.AddListener(delegate (float v) {
            UserSettings.EnviromentVolume = v;
        });
    }

    private void InitGraphicSettingsWindow()
    {
        _graphicQualityDropdown.ClearOptions();
        // Options are QualitySettings.names in order, so option index equals quality level.
        _graphicQualityDropdown.AddOptions(QualitySettings.names.ToList());
        _graphicQualityDropdown.onValueChanged.RemoveAllListeners();
        _graphicQualityDropdown.value = QualitySettings.GetQualityLevel();
        _graphicQualityDropdown.onValueChanged.AddListener(delegate (int qualityIndex)
        {
            // The stored value is the level name, for example index 2 of {"Low","Medium","High"}
            // stores "High".
            UserSettings.GraphicQuality = QualitySettings.names[qualityIndex];
        });
    }

    private void InitControlsSettingsWindow()
    {
        // Both sliders write straight into UserSettings, and their starting values come only from
        // UpdateView.
        _mouseHorizontalSensivitySlider.onValueChanged.RemoveAllListeners();
        _mouseHorizontalSensivitySlider.onValueChanged.AddListener(delegate (float v) {
            UserSettings.MouseHorizontalSensivity = v;
        });

        _mouseVerticalSensivitySlider.onValueChanged.RemoveAllListeners();
        _mouseVerticalSensivitySlider.onValueChanged.AddListener(delegate (float v) {
            UserSettings.MouseVerticalSensivity = v;
        });
    }

    /// <summary>
    /// Runs after every open. It matches the language and audio dropdowns by text, and sets the
    /// sliders and quality directly.
    /// </summary>
    private void UpdateView()
    {
        TMP_Dropdown.OptionData actualLanguage = _languageDropdown.options.Find(o => o.text == UserSettings.Language);
        // If the stored name is not among the options, for example a device that is now unplugged,
        // the dropdown keeps its current selection.
        if (actualLanguage != null)
        { 
            int actualLanguageIndex = _languageDropdown.options.IndexOf(actualLanguage);
            if (_languageDropdown.value != actualLanguageIndex)
            {
                // Without notify, so re-syncing the view does not write back into UserSettings.
                _languageDropdown.SetValueWithoutNotify(actualLanguageIndex);
            }
        }

        TMP_Dropdown.OptionData actualMic = _audioInputDropdown.options.Find(o => o.text == UserSettings.AudioInput);
        if (actualMic != null)
        {
            int actualMicIndex = _audioInputDropdown.options.IndexOf(actualMic);
            if (_audioInputDropdown.value != actualMicIndex)
            {
                _audioInputDropdown.SetValueWithoutNotify(actualMicIndex);
            }
        }

        TMP_Dropdown.OptionData actualSpeaker = _audioOutputDropdown.options.Find(o => o.text == UserSettings.AudioOutput);
        if (actualSpeaker != null)
        {
            int actualSpeakerIndex = _audioOutputDropdown.options.IndexOf(actualSpeaker);
            if (_audioOutputDropdown.value != actualSpeakerIndex)
            {
                _audioOutputDropdown.SetValueWithoutNotify(actualSpeakerIndex);
            }
        }

        _enviromentSoundVolumeSlider.SetValueWithoutNotify(UserSettings.EnviromentVolume);
        // Quality is read from the engine's current level, not from UserSettings.GraphicQuality.
        _graphicQualityDropdown.SetValueWithoutNotify(QualitySettings.GetQualityLevel());
        _mouseHorizontalSensivitySlider.SetValueWithoutNotify(UserSettings.MouseHorizontalSensivity);
        _mouseVerticalSensivitySlider.SetValueWithoutNotify(UserSettings.MouseVerticalSensivity);
    }
}
