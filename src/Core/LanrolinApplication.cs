/// <summary>
/// The application object: the settings, and the cloud and input providers that sit beside it.
/// </summary>
public class LanrolinApplication : Singleton<LanrolinApplication>
{
    /// <summary>
    /// Read once from the settings file; the host may change the fields before the scene starts.
    /// </summary>
    public static readonly ApplicationSettings Settings = ApplicationSettings.Load();

    public static string CLOUD_API_LINK => Settings.CloudApiLink;

    public LanrolinCloudProvider CloudProvider => GetComponent<LanrolinCloudProvider>();
    public PCInputActionsProvider InputProvider => GetComponent<PCInputActionsProvider>();

    private void Start()
    {
        // The stored mouse sensitivities apply from the start, not only once the settings change.
        InputProvider.OnSensivityHorizontalChanged(UserSettings.MouseHorizontalSensivity);
        InputProvider.OnSensivityVerticalChanged(UserSettings.MouseVerticalSensivity);
    }
}
