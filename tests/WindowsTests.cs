using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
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
using static TestSupport;

/// <summary>
/// The upload, participants, profile, settings and chat message windows as ExhibitionUI opens them,
/// against a fresh in-process cloud API.
/// </summary>
public class WindowsTests
{
    private static CloudApiServer s_cloud;

    private static LanrolinCloudProvider Cloud => LanrolinApplication.Instance.CloudProvider;

    private static PCInputActionsProvider Input => LanrolinApplication.Instance.InputProvider;

    [Fact]
    public void UploadWindow_UploadsFileLinkAndProduct()
    {
        ExhibitionUI ui = Scene("boris", "boris-pass", out ExhibitionBehaviour eb);
        Stream other = Relay(eb, out _);
        // Each of the three uploads must send the other visitor exactly these ints, with the
        // sender's id first.
        int[] told = { eb.Multiplayer.LocalId, 13, 1 };
        ui.ShowUploadFileWindow("present", 1, 0);
        UploadFileWindow w = Opened<UploadFileWindow>(ui);
        Assert.Equal(("jpg / png / pdf / mp4", false), (Text(w, "_extensionsField"), Get<GameObject>(w, "_catalogButton").activeInHierarchy));
        // The file dialog reads its path from standard input here, one line per prompt.
        Console.SetIn(new StringReader(Path.Combine(ServersHost.DataFolder, "files", "picture.png") + "\n"));
        w.OnSelectFileClick();
        Assert.Equal("picture.png", Get<TMP_InputField>(w, "_fileNameInput").text);
        Get<TMP_InputField>(w, "_fileDescriptionInput").text = "The arm, close";
        Upload(w, other, told);

        w.OnSelectUrlClick();
        Get<TMP_InputField>(w, "_urlInputField").text = "https://video.example.org/arm.mp4";
        w.OnSubmitUrlClick();
        Upload(w, other, told);
        List<MediaObject2D> items = EngineHost.RunUntil(Cloud.TryGetMediaObjects(EngineHost.RunUntil(Cloud.TryGetMediaGaleries(1))[0].id));
        Assert.Contains(items, i => i.name == "picture.png");
        Assert.Contains(items, i => i.name.StartsWith("video_link#") && i.name.EndsWith(".mp4"));

        // The window is closed before the next one opens, so that Opened finds a single open
        // window.
        w.OnCloseClick();
        ui.ShowUploadFileWindow("3d", 1, 0);
        w = Opened<UploadFileWindow>(ui);
        w.OnSelectCatalogItemClick();
        foreach (string name in new[] { "Machines", "Robots", "Robot arm" })
        {
            // The row is looked up afresh on every poll because the list fills in after each
            // click.
            Func<CatalogRow> row = () => Get<RectTransform>(w, "_catalogItemsParent").GetComponentsInChildren<CatalogRow>().FirstOrDefault(r => Text(r, "_nameField") == name);
            Until(() => row() != null);
            Click(row());
        }
        w.OnSelectCatalogElement();
        Until(() => Get<TMP_InputField>(w, "_fileNameInput").text == "Robot arm");
        Upload(w, other, told);
        MediaGalery3D podium = EngineHost.RunUntil(Cloud.TryGetPodiums(1))[0];
        Assert.Contains(EngineHost.RunUntil(Cloud.TryGetPodiumObjects(podium.id)), i => i.name == "Robot arm");
    }

    [Fact]
    public void Rule_UploadSizeLimitsByTypeAndTheUnknownType()
    {
        ExhibitionUI ui = Scene("boris", "boris-pass", out _);
        // Assert.Throws needs exactly Exception, not a subclass, for the unknown type.
        Assert.Throws<Exception>(() => ui.ShowUploadFileWindow("video", 1, 0));
        // The limits are binary megabytes: 10485760 = 10 * 1024 * 1024, 52428800 = 50 * 1024 *
        // 1024, 209715200 = 200 * 1024 * 1024.
        var limits = new[] { ("present", ".png", 10485760L, "image files is 10MB"), ("present", ".pdf", 52428800L, "PDF files is 50MB"), ("present", ".mp4", 209715200L, "video files is 200MB"), ("3d", ".glb", 52428800L, "3D files is 50MB") };
        foreach ((string type, string extension, long limit, string message) in limits)
        {
            ui.ShowUploadFileWindow(type, 1, 0);
            UploadFileWindow w = Opened<UploadFileWindow>(ui);
            string path = Path.Combine(Path.GetTempPath(), "limit" + extension);
            // One byte over the limit is refused and exactly the limit is accepted, so the limit
            // is inclusive.
            foreach (long size in new[] { limit + 1, limit })
            {
                using (FileStream file = File.Create(path))
                {
                    // SetLength gives the file its size without writing any data, so even the
                    // 200MB case stays quick.
                    file.SetLength(size);
                }
                // The dialog asks again after a path that is no file.
                Console.SetIn(new StringReader("/no/such" + extension + "\n" + path + "\n"));
                w.OnSelectFileClick();
                Assert.Equal(size > limit ? "Max size for " + message : string.Empty, Text(w, "_logField"));
                Assert.Equal(size > limit ? string.Empty : "limit" + extension, Get<TMP_InputField>(w, "_fileNameInput").text);
            }
            // After an accepted file, an empty answer keeps the path already chosen.
            Console.SetIn(new StringReader("\n"));
            w.OnSelectFileClick();
            Assert.Equal(path, Get<string>(w, "_filePathForUploading"));
            File.Delete(path);
            w.OnCloseClick();
            EngineHost.Frame();
        }
    }

    [Fact]
    public void VisitorsList_TabsRowsMuteProfileAndDirectChat()
    {
        ExhibitionUI ui = Scene("anna", "anna-pass", out ExhibitionBehaviour eb);
        SIPController sip = Voice(ui, eb);
        VisitorsListWindow list = Get<VisitorsListWindow>(ui, "_visitorsListWindow");
        LanrolinToggle[] tabs = { Get<LanrolinToggle>(list, "_globalChannelToggle"), Get<LanrolinToggle>(list, "_concreteZoneChannelToggle"), Get<LanrolinToggle>(list, "_dirrectChannelToggle") };
        foreach (LanrolinToggle tab in tabs)
        {
            // The tabs share one group, so clicking one turns the others off. The isOn checks
            // below rely on this.
            Set(tab, "_group", tabs);
        }
        RectTransform rows = Get<RectTransform>(list, "_partisipantContainer");
        Func<PartisipantView> row = () => rows.GetChild(0).GetComponent<PartisipantView>();
        // Rule: opened before the world channel connects, the window shows the world tab once it does.
        ui.SetVisitorsListsWindowOpened(true);
        Assert.False(tabs[0].gameObject.activeInHierarchy);
        EngineHost.RunUntil(sip.EnterExhibition(new Exhibition(EngineHost.RunUntil(Cloud.TryGetExhibitionInfo(1)))));
        Assert.True(tabs[0].gameObject.activeInHierarchy && tabs[0].isOn);

        // Rule: a row still waiting for its visitor when the window closes is not added.
        Arrive(eb, Profile("boris", "boris-pass"), 2);
        ui.SetVisitorsListsWindowOpened(false);
        // This waits long enough for the pending row, which must not appear once the window is
        // closed.
        EngineHost.RunFor(0.3f);
        Assert.Equal(0, rows.childCount);
        ui.SetVisitorsListsWindowOpened(true);
        Until(() => rows.childCount == 1);
        LanrolinChannelParticipant boris = row().Participant;
        Assert.Equal("Boris Lebedev", Text(row(), "_displayName"));
        row().OnShowProfileClick();
        Assert.Equal("Boris Lebedev", Text(Get<VisitorProfileWindow>(ui, "_profileWindow"), "_displayNameTextField"));
        row().OnDirrectChatClick();
        Click(tabs[2]);
        Until(() => rows.childCount == 1 && row().Participant == boris);

        var room = new VivoxChannelSessionWrap("3001", sip);
        Raise(sip, "ConnectedToConcreteZoneEvent", room);
        Assert.True(tabs[1].gameObject.activeInHierarchy);
        Click(tabs[1]);
        // The group window's modes: a member's row, the group admin's row, the add-to-group row.
        PartisipantView[] group = Enumerable.Range(0, 3).Select(_ => UnityEngine.Object.Instantiate(Get<PartisipantView>(list, "_partisipantViewPrefab"), ui.transform)).ToArray();
        var kept = new List<bool>();
        group[0].InitializeForGroupWindow(boris, sip, null, false, null, false);
        // A member's row hides teleport-to-me and offers direct chat.
        Assert.Equal((false, true), (Get<LanrolinButton>(group[0], "_teleportToMeButton").gameObject.activeInHierarchy, Get<GameObject>(group[0], "_goToDirectChatWindow").activeInHierarchy));
        group[1].InitializeForGroupWindow(boris, sip, null, false, kept.Add, true);
        Until(() => Get<LanrolinToggle>(group[1], "_addRemoveToggle").isOn);
        group[2].InitializeForAddToGroupWindow(boris, sip, null, kept.Add);
        Click(Get<LanrolinToggle>(group[1], "_addRemoveToggle"));
        Click(Get<LanrolinToggle>(group[2], "_addRemoveToggle"));
        // The false comes from the admin row's toggle going off and the true from the add row's
        // toggle going on, in click order.
        Assert.Equal(new[] { false, true }, kept);

        room.AddParticipant("boris@127.0.0.1");
        Until(() => rows.childCount == 1);
        LanrolinToggle mute = Get<LanrolinToggle>(row(), "_isMuted");
        // The stand-in voice mutes no one locally: after three tries the toggle shows that.
        Click(mute);
        Assert.True(mute.isOn);
        Until(() => !mute.isOn);

        // Rule: the zone tab falls back to the world tab when the zone is left, also while a row's removal waits.
        var log = new StringWriter();
        TextWriter console = Console.Out;
        // Console output is captured so that a logged exception fails the test. It is restored
        // before the assert so a failure still prints normally.
        Console.SetOut(log);
        room.RemoveParticipant("boris");
        Raise(sip, "LeaveConcreteZoneEvent", room);
        Assert.Equal((false, true), (tabs[1].gameObject.activeInHierarchy, tabs[0].isOn));
        Until(() => rows.childCount == 1 && row().Participant.ParentChannelName == "3000");
        EngineHost.RunFor(0.3f);
        Console.SetOut(console);
        Assert.DoesNotContain("Exception", log.ToString());

        eb.RemoveRemoteVisitor(2);
        Until(() => rows.childCount == 0);
    }

    [Fact]
    public void VisitorProfile_FieldsPhotoContactAndAdminControls()
    {
        ExhibitionUI ui = Scene("anna", "anna-pass", out ExhibitionBehaviour eb);
        Stream other = Relay(eb, out int otherId);
        UserProfile borisProfile = Profile("boris", "boris-pass");
        Visitor boris = Arrive(eb, borisProfile, otherId);
        boris.transform.position = new Vector3(4f, 0f, 7f);
        ui.ShowVisitorProfile(borisProfile);
        VisitorProfileWindow w = Get<VisitorProfileWindow>(ui, "_profileWindow");
        Assert.Equal(new[] { "Boris Lebedev", "Robotics Ltd", "Engineer", "Russia, Perm", "B" }, new[] { "_displayNameTextField", "_companyTextField", "_jobPostTextField", "_countryCityTextField", "_photoHack" }.Select(f => Text(w, f)));
        Assert.Equal((true, false), (Get<GameObject>(w, "_linkedin").activeInHierarchy, Get<GameObject>(w, "_twitter").activeInHierarchy));
        w.OnLinkedinClick();
        Assert.Equal("boris-lebedev", Application.OpenedUrls.Last());
        Assert.True(Get<GameObject>(w, "_adminControls").activeInHierarchy);
        int me = eb.Multiplayer.LocalId;
        w.Admin_OnMuteForAllToggleChanged(true);
        w.Admin_OnMuteForAllToggleChanged(false);
        w.Admin_OnKickVisitorClick();
        w.Admin_OnTeleportVisitorToMeClick();
        w.Admin_Refresh();
        // Each admin call above sends one frame, in the order of the calls: sender, command,
        // target, 0.
        foreach (int command in new[] { 6, 7, 10, 11, 8 })
        {
            Assert.Equal(new[] { me, command, otherId, 0 }, Next(other));
        }
        // The other visitor answers that it is muted for all.
        other.Write(new[] { 12, 9, me, 1 }.SelectMany(BitConverter.GetBytes).ToArray());
        Until(() => Get<LanrolinButton>(w, "_refreshButton").interactable && Get<LanrolinToggle>(w, "_muteForAllToggle").isOn);
        w.Admin_OnSitVisitorClick();
        Assert.Same(boris, eb.RemoteVisitorForSitting);
        w.Admin_OnTeleportToVisitorClick();
        Assert.Equal(boris.transform.position, eb.LocalVisitor.transform.position);
        w.OnCloseClick();
        EngineHost.Frame();
        // Closing the profile clears the visitor chosen for sitting.
        Assert.Null(eb.RemoteVisitorForSitting);
        // Unity's == reports a destroyed window as null, though the reference is not C# null, so
        // Assert.Null would not do here.
        Assert.True(Get<VisitorProfileWindow>(ui, "_profileWindow") == null);

        // The own profile: the photo is downloaded, and there is no contact toggle.
        ui.ShowVisitorProfile(Cloud.LocalUserProfile);
        w = Get<VisitorProfileWindow>(ui, "_profileWindow");
        Until(() => Get<Image>(w, "_photo").sprite != null);
        Assert.False(Get<LanrolinToggle>(w, "_favoriteToggle").gameObject.activeInHierarchy);

        // Added to the contacts after the question, the toggle stays on and locked.
        ui.ShowVisitorProfile(borisProfile);
        w = Get<VisitorProfileWindow>(ui, "_profileWindow");
        LanrolinToggle contact = Get<LanrolinToggle>(w, "_favoriteToggle");
        Click(contact);
        Assert.Equal((true, "Add user to favorite?"), (Get<GameObject>(ui, "_questionPanel").activeInHierarchy, Text(ui, "_questionText")));
        ui.OnQuestionYesClick();
        Until(() => !contact.interactable && contact.isOn);
        Assert.Contains(Cloud.FavoriteUsers, c => c.user_id == "2");
    }

    [Fact]
    public void Rule_AContactsToggleIsLocked()
    {
        ExhibitionUI ui = Scene("anna", "anna-pass", out ExhibitionBehaviour eb);
        UserProfile borisProfile = Profile("boris", "boris-pass");
        Arrive(eb, borisProfile, 2);
        // The contact exists before the window opens, so the toggle starts on and locked.
        Cloud.FavoriteUsers.Add(new FavoriteUser { user_id = "2", label = "Boris Lebedev" });
        ui.ShowVisitorProfile(borisProfile);
        LanrolinToggle contact = Get<LanrolinToggle>(Get<VisitorProfileWindow>(ui, "_profileWindow"), "_favoriteToggle");
        Assert.Equal((true, false), (contact.isOn, contact.interactable));
        Click(contact);
        Assert.False(Get<GameObject>(ui, "_questionPanel").activeInHierarchy);
    }

    [Fact]
    public void Settings_StoredAppliedAndShownOnOpen()
    {
        ExhibitionUI ui = Scene("anna", "anna-pass", out ExhibitionBehaviour eb);
        SIPController sip = Voice(ui, eb);
        SettingsWindow s = Get<SettingsWindow>(ui, "_settingsWindow");
        TMP_Dropdown language = Get<TMP_Dropdown>(s, "_languageDropdown");
        Slider volume = Get<Slider>(s, "_enviromentSoundVolumeSlider"), horizontal = Get<Slider>(s, "_mouseHorizontalSensivitySlider");
        // The dropdown has no options of its own. Index 1 is then "Deutsch".
        language.AddOptions(new List<string> { "English", "Deutsch" });
        ui.SetActiveSettingsWindow(true);
        Assert.True(s.IsOpened);
        foreach ((string control, int value) in new[] { ("_languageDropdown", 1), ("_audioInputDropdown", 1), ("_audioOutputDropdown", 2), ("_graphicQualityDropdown", 1) })
        {
            Get<TMP_Dropdown>(s, control).value = value;
        }
        volume.value = 0.25f;
        horizontal.value = 2f;
        Get<Slider>(s, "_mouseVerticalSensivitySlider").value = 3f;

        Assert.Equal(("Deutsch", "Stand-in Microphone", "Stand-in Headphones"), (LocalizationManager.CurrentLanguage, sip.AvaliableInputAudioDevices.ActiveDevice, sip.AvaliableOutputAudioDevices.ActiveDevice));
        Assert.Equal((0.25f, 1), (AudioListener.volume, QualitySettings.GetQualityLevel()));
        Assert.Equal((2f, 3f), (Get<float>(Input, "_horizontalMouseSensivity"), Get<float>(Input, "_verticalMouseSensivity")));
        var stored = JsonConvert.DeserializeObject<SettingsHolder>(File.ReadAllText(Path.Combine(Application.persistentDataPath, "user-settings.json")));
        Assert.Equal(("Deutsch", 0.25f, "Low", 2f, 3f), (stored.language, stored.audio_enviroment_volume, stored.graphic_quality, stored.mouse_sensivity_horizontal, stored.mouse_sensivity_vertical));

        s.OnCloseCLick();
        language.SetValueWithoutNotify(0);
        volume.SetValueWithoutNotify(1f);
        horizontal.SetValueWithoutNotify(0.5f);
        AudioListener.volume = 0.8f;
        ui.SetActiveSettingsWindow(true);
        // Reopening the window shows the stored values in the controls. It does not apply them
        // again, so AudioListener.volume keeps 0.8.
        Assert.Equal((1, 0.25f, 2f, 0.8f), (language.value, volume.value, horizontal.value, AudioListener.volume));

        // Rule: a stored setting that is not among the options leaves the control alone.
        UserSettings.Language = "Klingon";
        s.OnCloseCLick();
        ui.SetActiveSettingsWindow(true);
        Assert.Equal(1, language.value);
        language.value = 0;
        Assert.Equal("English", UserSettings.Language);
    }

    [Fact]
    public void TextMessageView_SenderTextColourLinksAndCopyMode()
    {
        EngineHost.Reset();
        var go = new GameObject("Message");
        TextMessageView view = go.AddComponent<TextMessageView>();
        string text = "Go <color=green><link=\"https://example.org/arm\">arm</link></color> now";
        view.Initialize(new TextMessage("Anna Orlova", text, Color.red));
        TMP_Text message = Get<TMP_Text>(view, "_messageField");
        Assert.Equal(("Anna Orlova", text, Color.red), (Text(view, "_senderNameField"), message.text, message.color));

        // In this layout, x 45 falls on the linked word and x 5 on "Go".
        var onLink = new PointerEventData { position = new Vector2(45f, 5f) };
        var offLink = new PointerEventData { position = new Vector2(5f, 5f) };
        view.OnPointerMove(onLink);
        // Hovering wraps the whole coloured link in underline tags. Moving off restores the text
        // as given.
        Assert.Equal("Go <u><color=green><link=\"https://example.org/arm\">arm</link></color></u> now", message.text);
        view.OnPointerMove(offLink);
        Assert.Equal(text, message.text);
        view.OnPointerClick(onLink);
        Assert.Equal("https://example.org/arm", Application.OpenedUrls.Last());

        TMP_InputField copyable = go.AddComponent<TMP_InputField>();
        Set(view, "_isSupportCopy", true);
        // In copy mode the text goes to the input field, and the message field keeps its earlier
        // text.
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
        // 27 frames of 1/60 s make 0.45 s, under the 0.5 s alert time; 5 more make 32 frames,
        // about 0.533 s, by which time the alert is gone.
        Enumerable.Range(0, 27).ToList().ForEach(_ => EngineHost.Frame(1f / 60f));
        Assert.True(alert.activeInHierarchy);
        Enumerable.Range(0, 5).ToList().ForEach(_ => EngineHost.Frame(1f / 60f));
        Assert.False(alert.activeInHierarchy);

        string answer = null;
        ui.ShowQuestion("Delete?", () => answer = "yes", () => answer = "no");
        ui.OnQuestionNoClick();
        Assert.Equal("no", answer);
        // With null callbacks, Yes only closes the panel.
        ui.ShowQuestion("Delete?", null, null);
        ui.OnQuestionYesClick();
        Assert.False(Get<GameObject>(ui, "_questionPanel").activeInHierarchy);

        PointerOnUIBehaviour panel = new GameObject("Panel").AddComponent<PointerOnUIBehaviour>();
        panel.OnPointerEnter(new PointerEventData());
        Assert.True(Get<bool>(Input, "_isPointerOnUI"));
        panel.OnPointerExit(new PointerEventData());
        Assert.False(Get<bool>(Input, "_isPointerOnUI"));
    }

    /// <summary>
    /// The scene's root objects as a scene holds them, signed in as the login screen would.
    /// </summary>
    private static ExhibitionUI Scene(string login, string password, out ExhibitionBehaviour exhibition)
    {
        EngineHost.Reset();
        // s_cloud is static and shared between tests, so the previous server is stopped first.
        s_cloud?.Stop();
        // Port 0 takes a free port, which is then read back from s_cloud.Port.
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
        // Both panels start hidden so that later activeInHierarchy checks see only what the test
        // caused.
        Get<GameObject>(ui, "_allertPanel").SetActive(false);
        Get<GameObject>(ui, "_questionPanel").SetActive(false);
        // Cloud.LocalUserProfile is read next, so sign-in must have succeeded.
        Assert.True(EngineHost.RunUntil(Cloud.TryInitialize(login, password)).Item1);
        Arrive(exhibition, Cloud.LocalUserProfile, 0);
        EngineHost.Frame();
        return ui;
    }

    /// <summary>
    /// The voice provider as a registration leaves it (no call made).
    /// </summary>
    private static SIPController Voice(ExhibitionUI ui, ExhibitionBehaviour exhibition)
    {
        var sip = new SIPController();
        Type client = typeof(SIPController).GetNestedType("SIPClient", BindingFlags.NonPublic);
        // The client type is private and nested, so it is built by reflection. The arguments must
        // match its constructor, or Activator throws MissingMethodException.
        Set(sip, "_sipClient", Activator.CreateInstance(client, sip, "anna", "anna-sip", 5070, "127.0.0.1", 5061));
        // The property has no reachable setter, so its backing field is set.
        Set(exhibition, "<CommunicationProvider>k__BackingField", sip);
        ui.Initialize(sip);
        return sip;
    }

    private static UserProfile Profile(string login, string password)
    {
        // A separate provider signs in the other user, so the test's own Cloud.LocalUserProfile
        // stays unchanged.
        LanrolinCloudProvider other = new GameObject("Other").AddComponent<LanrolinCloudProvider>();
        EngineHost.RunUntil(other.TryInitialize(login, password));
        return other.LocalUserProfile;
    }

    /// <summary>
    /// A visitor arrives as ExhibitionBehaviour adds one that the multiplayer server tells of
    /// (network id 0: the local one).
    /// </summary>
    private static Visitor Arrive(ExhibitionBehaviour exhibition, UserProfile profile, int remoteId)
    {
        var go = new GameObject(profile.first_name);
        go.AddComponent<VisitorViewSynchronizer>();
        Visitor visitor = go.AddComponent<Visitor>();
        if (remoteId == 0)
        {
            visitor.Initialize(true, profile);
            Set(exhibition, "<LocalVisitor>k__BackingField", visitor);
            return visitor;
        }
        profile.InitializeRemote(visitor, remoteId);
        visitor.Initialize(false, profile);
        exhibition.RemoteVisitors.Add(remoteId, visitor);
        // An event can only be raised from inside its class, so it is invoked through its field.
        // The field is null while nobody is subscribed.
        Get<Action>(exhibition, "WorldParticipantsChanged")?.Invoke();
        return visitor;
    }

    /// <summary>
    /// A relay (started off the loop's thread), the other visitor's end of it, the exhibition connected.
    /// </summary>
    private static Stream Relay(ExhibitionBehaviour exhibition, out int otherId)
    {
        // The relay must be listening before the TcpClient connects, hence the wait on Result.
        RelayServer relay = Task.Run(() => ServersHost.StartRelay(0)).Result;
        Stream other = new TcpClient("127.0.0.1", relay.Port).GetStream();
        // The other end connects first and reads its Welcome frame. The first int of that frame is
        // its id.
        otherId = Next(other, RelayServer.Welcome)[0];
        EngineHost.RunUntil(exhibition.Multiplayer.Connect("127.0.0.1", relay.Port));
        return other;
    }

    /// <summary>
    /// The next frame of the kind that the other visitor gets (positions skipped), as ints.
    /// </summary>
    private static int[] Next(Stream other, byte kind = RelayServer.Message) => EngineHost.RunUntil(NextAsync(other, kind), 10f);

    private static async Task<int[]> NextAsync(Stream other, byte kind)
    {
        byte[] frame;
        do
        {
            var length = new byte[4];
            await other.ReadExactlyAsync(length);
            frame = new byte[BitConverter.ToInt32(length)];
            await other.ReadExactlyAsync(frame);
        }
        while (frame[0] != kind || frame.Length > 8 && BitConverter.ToInt32(frame, 5) == 1);
        // Integer division drops the kind byte: a 17-byte frame (1 kind byte and 4 ints) gives 17
        // / 4 = 4 ints, read at bytes 1, 5, 9 and 13.
        return Enumerable.Range(0, frame.Length / 4).Select(i => BitConverter.ToInt32(frame, 1 + 4 * i)).ToArray();
    }

    /// <summary>
    /// Uploads what the window holds: the progress is shown, then the result, and the other visitor is told.
    /// </summary>
    private static void Upload(UploadFileWindow w, Stream other, int[] told)
    {
        var progress = new List<string>();
        w.OnUploadFileClick();
        Until(() =>
        {
            progress.Add(Text(w, "_progressText"));
            return Text(w, "_logField").Length > 0;
        });
        // At least one poll must have seen a percentage, so progress is shown before the result.
        Assert.Contains(progress, p => p.EndsWith(" %"));
        Assert.Equal(("File uploaded", true), (Text(w, "_logField"), Get<Image>(w, "_okImage").enabled));
        Assert.Equal(told, Next(other));
    }

    /// <summary>
    /// Single throws unless exactly one window of the type is open, so each test closes a window
    /// before it opens the next.
    /// </summary>
    private static T Opened<T>(ExhibitionUI ui) where T : UICanvasWindow => ui.GetComponentsInChildren<T>().Single(w => w.IsOpened);

    /// <summary>
    /// This calls the handler directly, without an EventSystem. The target must implement
    /// IPointerClickHandler, or the cast throws.
    /// </summary>
    private static void Click(Component target) => ((IPointerClickHandler)target).OnPointerClick(new PointerEventData());

    /// <summary>
    /// The event is raised through its field. Nothing happens if nobody is subscribed.
    /// </summary>
    private static void Raise(SIPController sip, string name, ILanrolinChannelSession channel) => Get<Action<ILanrolinChannelSession>>(sip, name)?.Invoke(channel);

    private static string Text(object owner, string field) => Get<TMP_Text>(owner, field).text;
}
