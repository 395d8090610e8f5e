using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using I2.Loc;
using Lanrolin;
using Lanrolin.SIP;
using Newtonsoft.Json;
using Servers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Jobs 4, 9, 10, 11 and 19: the windows as ExhibitionUI opens them, on the engine stand-in's loop,
/// against the cloud API stand-in started in-process (a fresh one per test).
/// </summary>
public class WindowsTests
{
    private static CloudApiServer s_cloud;

    private static LanrolinCloudProvider Cloud => LanrolinApplication.Instance.CloudProvider;

    [Fact]
    public void Job4_UploadWindow_UploadsFileLinkAndProduct()
    {
        ExhibitionUI ui = Scene("boris", "boris-pass", out _);
        ui.ShowUploadFileWindow("present", 1, 0);
        UploadFileWindow w = Opened<UploadFileWindow>(ui);
        Assert.Equal("jpg / png / pdf / mp4", Text(w, "_extensionsField"));
        Assert.False(Get<GameObject>(w, "_catalogButton").activeInHierarchy);
        Console.SetIn(new StringReader(Path.Combine(ServersHost.DataFolder, "files", "picture.png") + "\n"));
        w.OnSelectFileClick();
        Assert.Equal("picture.png", Get<TMP_InputField>(w, "_fileNameInput").text);
        Get<TMP_InputField>(w, "_fileDescriptionInput").text = "The arm, close";
        var progress = new List<string>();
        Upload(w, progress);
        Assert.Contains("100.00 %", progress);

        w.OnSelectUrlClick();
        Get<TMP_InputField>(w, "_urlInputField").text = "https://video.example.org/arm.mp4";
        w.OnSubmitUrlClick();
        Upload(w, progress);
        List<MediaObject2D> items = EngineHost.RunUntil(Cloud.TryGetMediaObjects(EngineHost.RunUntil(Cloud.TryGetMediaGaleries(1))[0].id));
        Assert.Contains(items, i => i.name == "picture.png");
        Assert.Contains(items, i => i.name.StartsWith("video_link#") && i.name.EndsWith(".mp4"));

        w.OnCloseClick();
        ui.ShowUploadFileWindow("3d", 1, 0);
        w = Opened<UploadFileWindow>(ui);
        w.OnSelectCatalogItemClick();
        RectTransform rows = Get<RectTransform>(w, "_catalogItemsParent");
        ClickRow(rows, "Machines");
        ClickRow(rows, "Robots");
        ClickRow(rows, "Robot arm");
        Assert.Equal("1", Get<TMP_InputField>(w, "_inputIdField").text);
        w.OnSelectCatalogElement();
        Until(() => Get<TMP_InputField>(w, "_fileNameInput").text == "Robot arm");
        Upload(w, progress);
        MediaGalery3D podium = EngineHost.RunUntil(Cloud.TryGetPodiums(1))[0];
        Assert.Contains(EngineHost.RunUntil(Cloud.TryGetPodiumObjects(podium.id)), i => i.name == "Robot arm");
    }

    [Fact]
    public void Job4_Rule_UploadSizeLimitsByTypeAndTheUnknownType()
    {
        ExhibitionUI ui = Scene("boris", "boris-pass", out _);
        Assert.Throws<Exception>(() => ui.ShowUploadFileWindow("video", 1, 0));
        var limits = new[] { ("present", ".png", 10485760L, "image files is 10MB"), ("present", ".pdf", 52428800L, "PDF files is 50MB"), ("present", ".mp4", 209715200L, "video files is 200MB"), ("3d", ".glb", 52428800L, "3D files is 50MB") };
        foreach ((string type, string extension, long limit, string message) in limits)
        {
            ui.ShowUploadFileWindow(type, 1, 0);
            UploadFileWindow w = Opened<UploadFileWindow>(ui);
            string path = Path.Combine(Path.GetTempPath(), "limit" + extension);
            foreach (long size in new[] { limit + 1, limit })
            {
                using (FileStream file = File.Create(path))
                {
                    file.SetLength(size);
                }
                Console.SetIn(new StringReader(path + "\n"));
                w.OnSelectFileClick();
                Assert.Equal(size > limit ? "Max size for " + message : string.Empty, Text(w, "_logField"));
                Assert.Equal(size > limit ? string.Empty : "limit" + extension, Get<TMP_InputField>(w, "_fileNameInput").text);
            }
            File.Delete(path);
            w.OnCloseClick();
            EngineHost.Frame();
        }
    }

    [Fact]
    public void Job9_VisitorsList_TabsRowsMuteProfileAndDirectChat()
    {
        ExhibitionUI ui = Scene("anna", "anna-pass", out ExhibitionBehaviour eb);
        SIPController sip = Voice(ui, eb);
        VisitorsListWindow list = Get<VisitorsListWindow>(ui, "_visitorsListWindow");
        LanrolinToggle[] tabs = { Get<LanrolinToggle>(list, "_globalChannelToggle"), Get<LanrolinToggle>(list, "_concreteZoneChannelToggle"), Get<LanrolinToggle>(list, "_dirrectChannelToggle") };
        foreach (LanrolinToggle tab in tabs)
        {
            Set(tab, "_group", tabs);
        }
        RectTransform rows = Get<RectTransform>(list, "_partisipantContainer");
        ui.SetVisitorsListsWindowOpened(true);
        Assert.False(tabs[0].gameObject.activeInHierarchy);
        EngineHost.RunUntil(sip.EnterExhibition(new Exhibition(EngineHost.RunUntil(Cloud.TryGetExhibitionInfo(1)))));
        Assert.True(tabs[0].gameObject.activeInHierarchy && tabs[0].isOn);

        Arrive(eb, Profile("boris", "boris-pass"), 2);
        Until(() => rows.childCount == 1);
        PartisipantView row = rows.GetChild(0).GetComponent<PartisipantView>();
        Assert.Equal("Boris Lebedev", Text(row, "_displayName"));
        Assert.False(Get<LanrolinToggle>(row, "_isMuted").gameObject.activeInHierarchy);
        row.OnShowProfileClick();
        Assert.Equal("Boris Lebedev", Text(Get<VisitorProfileWindow>(ui, "_profileWindow"), "_displayNameTextField"));
        row.OnDirrectChatClick();
        Click(tabs[2]);
        Until(() => rows.childCount == 1);
        Assert.Equal("boris", rows.GetChild(0).GetComponent<PartisipantView>().Participant.AccountName);

        var room = new VivoxChannelSessionWrap("3001", sip);
        Raise(sip, "ConnectedToConcreteZoneEvent", room);
        Assert.True(tabs[1].gameObject.activeInHierarchy);
        Click(tabs[1]);
        Assert.Equal(0, rows.childCount);
        room.AddParticipant("boris@127.0.0.1");
        Until(() => rows.childCount == 1);
        LanrolinToggle mute = Get<LanrolinToggle>(rows.GetChild(0).GetComponent<PartisipantView>(), "_isMuted");
        Assert.True(mute.gameObject.activeInHierarchy);
        // The stand-in voice never mutes anyone locally: after three tries the toggle shows that.
        Click(mute);
        Assert.True(mute.isOn);
        Until(() => !mute.isOn);

        // Rule: the zone tab falls back to the world tab when the zone is left.
        Raise(sip, "LeaveConcreteZoneEvent", room);
        Assert.False(tabs[1].gameObject.activeInHierarchy);
        Assert.True(tabs[0].isOn);
        Until(() => rows.childCount == 1 && rows.GetChild(0).GetComponent<PartisipantView>().Participant.ParentChannelName == "3000");

        eb.RemoveRemoteVisitor(2);
        Until(() => rows.childCount == 0);
        ui.SetVisitorsListsWindowOpened(false);
        Assert.False(list.IsOpened);
    }

    [Fact]
    public void Job10_VisitorProfile_FieldsPhotoContactAndAdminControls()
    {
        ExhibitionUI ui = Scene("anna", "anna-pass", out ExhibitionBehaviour eb);
        UserProfile borisProfile = Profile("boris", "boris-pass");
        Visitor boris = Arrive(eb, borisProfile, 2);
        boris.transform.position = new Vector3(4f, 0f, 7f);
        ui.ShowVisitorProfile(borisProfile);
        VisitorProfileWindow w = Get<VisitorProfileWindow>(ui, "_profileWindow");
        Assert.True(w.IsOpened);
        Assert.Equal(new[] { "Boris Lebedev", "Robotics Ltd", "Engineer", "Russia, Perm", "B" }, new[] { "_displayNameTextField", "_companyTextField", "_jobPostTextField", "_countryCityTextField", "_photoHack" }.Select(f => Text(w, f)));
        Assert.True(Get<GameObject>(w, "_linkedin").activeInHierarchy);
        Assert.False(Get<GameObject>(w, "_twitter").activeInHierarchy);
        w.OnLinkedinClick();
        Assert.Equal("boris-lebedev", Application.OpenedUrls.Last());
        Assert.True(Get<GameObject>(w, "_adminControls").activeInHierarchy);

        LanrolinToggle contact = Get<LanrolinToggle>(w, "_favoriteToggle");
        Click(contact);
        Assert.True(Get<GameObject>(ui, "_questionPanel").activeInHierarchy);
        Assert.Equal("Add user to favorite?", Text(ui, "_questionText"));
        ui.OnQuestionYesClick();
        Until(() => !contact.interactable);
        Assert.True(contact.isOn);
        Assert.Contains(Cloud.FavoriteUsers, c => c.user_id == "2");

        w.Admin_OnSitVisitorClick();
        Assert.Same(boris, eb.RemoteVisitorForSitting);
        w.Admin_OnTeleportToVisitorClick();
        Assert.Equal(boris.transform.position, eb.LocalVisitor.transform.position);
        w.OnCloseClick();
        EngineHost.Frame();
        Assert.Null(eb.RemoteVisitorForSitting);
        Assert.True(Get<VisitorProfileWindow>(ui, "_profileWindow") == null);

        // The own profile: the photo is downloaded, and there is no contact toggle.
        ui.ShowVisitorProfile(Cloud.LocalUserProfile);
        w = Get<VisitorProfileWindow>(ui, "_profileWindow");
        Until(() => Get<Image>(w, "_photo").sprite != null);
        Assert.False(Get<LanrolinToggle>(w, "_favoriteToggle").gameObject.activeInHierarchy);
    }

    [Fact]
    public void Job10_Rule_AContactsToggleIsLocked()
    {
        ExhibitionUI ui = Scene("anna", "anna-pass", out ExhibitionBehaviour eb);
        UserProfile borisProfile = Profile("boris", "boris-pass");
        Arrive(eb, borisProfile, 2);
        EngineHost.RunUntil(Cloud.AddUserToFavorite("2", "Boris Lebedev"));
        EngineHost.RunUntil(Cloud.UpdateFavoriteUsersList());
        ui.ShowVisitorProfile(borisProfile);
        LanrolinToggle contact = Get<LanrolinToggle>(Get<VisitorProfileWindow>(ui, "_profileWindow"), "_favoriteToggle");
        Assert.True(contact.isOn);
        Assert.False(contact.interactable);
        Click(contact);
        Assert.False(Get<GameObject>(ui, "_questionPanel").activeInHierarchy);
    }

    [Fact]
    public void Job11_Settings_StoredAppliedAndShownOnOpen()
    {
        ExhibitionUI ui = Scene("anna", "anna-pass", out ExhibitionBehaviour eb);
        SIPController sip = Voice(ui, eb);
        SettingsWindow s = Get<SettingsWindow>(ui, "_settingsWindow");
        TMP_Dropdown language = Get<TMP_Dropdown>(s, "_languageDropdown");
        Slider volume = Get<Slider>(s, "_enviromentSoundVolumeSlider");
        Slider horizontal = Get<Slider>(s, "_mouseHorizontalSensivitySlider");
        language.AddOptions(new List<string> { "English", "Deutsch" });
        ui.SetActiveSettingsWindow(true);
        Assert.True(s.IsOpened);
        language.value = 1;
        Get<TMP_Dropdown>(s, "_audioInputDropdown").value = 1;
        Get<TMP_Dropdown>(s, "_audioOutputDropdown").value = 2;
        volume.value = 0.25f;
        Get<TMP_Dropdown>(s, "_graphicQualityDropdown").value = 1;
        horizontal.value = 2f;
        Get<Slider>(s, "_mouseVerticalSensivitySlider").value = 3f;

        Assert.Equal("Deutsch", LocalizationManager.CurrentLanguage);
        Assert.Equal("Stand-in Microphone", sip.AvaliableInputAudioDevices.ActiveDevice);
        Assert.Equal("Stand-in Headphones", sip.AvaliableOutputAudioDevices.ActiveDevice);
        Assert.Equal((0.25f, 1), (AudioListener.volume, QualitySettings.GetQualityLevel()));
        PCInputActionsProvider input = LanrolinApplication.Instance.InputProvider;
        Assert.Equal((2f, 3f), (Get<float>(input, "_horizontalMouseSensivity"), Get<float>(input, "_verticalMouseSensivity")));
        var stored = JsonConvert.DeserializeObject<SettingsHolder>(File.ReadAllText(Path.Combine(Application.persistentDataPath, "user-settings.json")));
        Assert.Equal(("Deutsch", 0.25f, "Low", 2f, 3f), (stored.language, stored.audio_enviroment_volume, stored.graphic_quality, stored.mouse_sensivity_horizontal, stored.mouse_sensivity_vertical));

        ui.SetActiveSettingsWindow(false);
        Assert.False(s.IsOpened);
        language.SetValueWithoutNotify(0);
        volume.SetValueWithoutNotify(1f);
        horizontal.SetValueWithoutNotify(0.5f);
        AudioListener.volume = 0.8f;
        ui.SetActiveSettingsWindow(true);
        Assert.Equal((1, 0.25f, 2f), (language.value, volume.value, horizontal.value));
        Assert.Equal(0.8f, AudioListener.volume);

        // Rule: a stored setting that is not among the options leaves the control alone.
        UserSettings.Language = "Klingon";
        s.OnCloseCLick();
        ui.SetActiveSettingsWindow(true);
        Assert.Equal(1, language.value);
        language.value = 0;
        Assert.Equal("English", UserSettings.Language);
    }

    [Fact]
    public void Job19_TextMessageView_SenderTextColourLinksAndCopyMode()
    {
        EngineHost.Reset();
        var go = new GameObject("Message");
        TextMessageView view = go.AddComponent<TextMessageView>();
        string text = "Go <color=green><link=\"https://example.org/arm\">arm</link></color> now";
        view.Initialize(new TextMessage("Anna Orlova", text, Color.red));
        TMP_Text message = Get<TMP_Text>(view, "_messageField");
        Assert.Equal(("Anna Orlova", text, Color.red), (Text(view, "_senderNameField"), message.text, message.color));

        var onLink = new PointerEventData { position = new Vector2(45f, 5f) };
        var offLink = new PointerEventData { position = new Vector2(5f, 5f) };
        view.OnPointerMove(onLink);
        Assert.Equal("Go <u><color=green><link=\"https://example.org/arm\">arm</link></color></u> now", message.text);
        view.OnPointerMove(offLink);
        Assert.Equal(text, message.text);
        view.OnPointerClick(offLink);
        view.OnPointerClick(onLink);
        Assert.Equal("https://example.org/arm", Application.OpenedUrls.Last());

        TMP_InputField copyable = go.AddComponent<TMP_InputField>();
        Set(view, "_isSupportCopy", true);
        view.Initialize(new TextMessage("Boris Lebedev", "copy me", Color.white));
        Assert.Equal("copy me", copyable.text);
        Assert.Equal(text, message.text);
    }

    [Fact]
    public void ExhibitionUI_AlertQuestionAndPointerOverUI()
    {
        ExhibitionUI ui = Scene("anna", "anna-pass", out _);
        GameObject alert = Get<GameObject>(ui, "_allertPanel");
        ui.ShowAllert("Chat channel changed", 0.5f);
        Assert.Equal("Chat channel changed", Text(ui, "_allertText"));
        for (int i = 0; i < 27; i++)
        {
            EngineHost.Frame(1f / 60f);
        }
        Assert.True(alert.activeInHierarchy);
        for (int i = 0; i < 5; i++)
        {
            EngineHost.Frame(1f / 60f);
        }
        Assert.False(alert.activeInHierarchy);

        string answer = null;
        ui.ShowQuestion("Delete?", () => answer = "yes", () => answer = "no");
        ui.OnQuestionNoClick();
        Assert.Equal("no", answer);
        ui.ShowQuestion("Delete?", null, null);
        ui.OnQuestionYesClick();
        Assert.False(Get<GameObject>(ui, "_questionPanel").activeInHierarchy);

        PointerOnUIBehaviour panel = new GameObject("Panel").AddComponent<PointerOnUIBehaviour>();
        panel.OnPointerEnter(new PointerEventData());
        Assert.True(Get<bool>(LanrolinApplication.Instance.InputProvider, "_isPointerOnUI"));
        panel.OnPointerExit(new PointerEventData());
        Assert.False(Get<bool>(LanrolinApplication.Instance.InputProvider, "_isPointerOnUI"));
    }

    /// <summary>
    /// The scene's root objects as a scene holds them, signed in as the login screen would.
    /// </summary>
    private static ExhibitionUI Scene(string login, string password, out ExhibitionBehaviour exhibition)
    {
        EngineHost.Reset();
        s_cloud?.Stop();
        s_cloud = ServersHost.StartCloudApi(ServersHost.DataFolder, 0);
        string root = "http://127.0.0.1:" + s_cloud.Port;
        LanrolinApplication.Settings.CloudApiLink = root + "/api/";
        LanrolinApplication.Settings.AdminLink = root + "/admin/site/";
        LanrolinApplication.Settings.CatalogApiLink = root + "/catalog/";
        var app = new GameObject("Application");
        app.AddComponent<LanrolinCloudProvider>();
        app.AddComponent<PCInputActionsProvider>();
        app.AddComponent<LanrolinApplication>();
        ExhibitionUI ui = new GameObject("Canvas").AddComponent<ExhibitionUI>();
        var go = new GameObject("Exhibition");
        go.AddComponent<LanrolinCloudMessageListener>().enabled = false;
        exhibition = go.AddComponent<ExhibitionBehaviour>();
        Set(exhibition, "_ui", ui);
        Assert.True(EngineHost.RunUntil(Cloud.TryInitialize(login, password)).Item1);
        Set(exhibition, "<LocalVisitor>k__BackingField", MakeVisitor(Cloud.LocalUserProfile, true));
        EngineHost.Frame();
        return ui;
    }

    /// <summary>
    /// The voice provider as a registration leaves it (the account known, no call made).
    /// </summary>
    private static SIPController Voice(ExhibitionUI ui, ExhibitionBehaviour exhibition)
    {
        var sip = new SIPController();
        Type client = typeof(SIPController).GetNestedType("SIPClient", BindingFlags.NonPublic);
        Set(sip, "_sipClient", Activator.CreateInstance(client, sip, "anna", "anna-sip", 5070, "127.0.0.1", 5061));
        Set(exhibition, "<CommunicationProvider>k__BackingField", sip);
        ui.Initialize(sip);
        return sip;
    }

    private static UserProfile Profile(string login, string password)
    {
        LanrolinCloudProvider other = new GameObject("Other").AddComponent<LanrolinCloudProvider>();
        EngineHost.RunUntil(other.TryInitialize(login, password));
        return other.LocalUserProfile;
    }

    private static Visitor MakeVisitor(UserProfile profile, bool local, int remoteId = 0)
    {
        var go = new GameObject(profile.first_name);
        go.AddComponent<VisitorViewSynchronizer>();
        Visitor visitor = go.AddComponent<Visitor>();
        if (!local)
        {
            profile.InitializeRemote(visitor, remoteId);
        }
        visitor.Initialize(local, profile);
        return visitor;
    }

    /// <summary>
    /// A visitor arrives as the multiplayer server tells of it.
    /// </summary>
    private static Visitor Arrive(ExhibitionBehaviour exhibition, UserProfile profile, int remoteId)
    {
        Visitor visitor = MakeVisitor(profile, false, remoteId);
        exhibition.RemoteVisitors.Add(remoteId, visitor);
        Get<Action>(exhibition, "WorldParticipantsChanged")?.Invoke();
        return visitor;
    }

    private static void Upload(UploadFileWindow w, List<string> progress)
    {
        TMP_Text progressText = Get<TMP_Text>(w, "_progressText");
        w.OnUploadFileClick();
        Until(() =>
        {
            progress.Add(progressText.text);
            return Text(w, "_logField").Length > 0;
        });
        Assert.Equal("File uploaded", Text(w, "_logField"));
        Assert.True(Get<Image>(w, "_okImage").enabled);
    }

    private static void ClickRow(RectTransform rows, string name)
    {
        Until(() => rows.childCount > 0 && Enumerable.Range(0, rows.childCount).Any(i => Text(rows.GetChild(i).GetComponent<CatalogRow>(), "_nameField") == name));
        Click(Enumerable.Range(0, rows.childCount).Select(i => rows.GetChild(i).GetComponent<CatalogRow>()).First(r => Text(r, "_nameField") == name));
    }

    private static T Opened<T>(ExhibitionUI ui) where T : UICanvasWindow
    {
        return ui.GetComponentsInChildren<T>().Single(w => w.IsOpened);
    }

    private static void Until(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(clock.Elapsed.TotalSeconds < 20, "timed out");
            EngineHost.Frame();
            Thread.Sleep(5);
        }
    }

    private static void Click(Component target) => ((IPointerClickHandler)target).OnPointerClick(new PointerEventData());

    private static void Raise(SIPController sip, string name, ILanrolinChannelSession channel) => Get<Action<ILanrolinChannelSession>>(sip, name)?.Invoke(channel);

    private static string Text(object owner, string field) => Get<TMP_Text>(owner, field).text;

    private static T Get<T>(object owner, string name) => (T)Field(owner.GetType(), name).GetValue(owner);

    private static void Set(object owner, string name, object value) => Field(owner.GetType(), name).SetValue(owner, value);

    private static FieldInfo Field(Type type, string name)
    {
        for (; type != null; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field != null)
            {
                return field;
            }
        }
        throw new MissingFieldException(name);
    }
}
