/*
 * Drives one stand's contents end to end. Each test gets a reset engine and a new cloud API server
 * whose port goes into the application's links, then signs in and creates a zone with id 1. It
 * builds one content through ExampleScene and acts on it through its handlers. EngineHost steps
 * frames, one at a time, for a set time or until a task or condition completes. Tests that need
 * another visitor open a raw TCP Peer to a relay shared by the class; Ints builds their messages
 * byte for byte, so offsets such as 12 and 16 count leading four-byte ints.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using InteractiveWhiteboard;
using Lanrolin.Network;
using Servers;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static TestSupport;
using Gltf = SharpGLTF.Schema2;
using N = System.Numerics;

/// <summary>
/// Galleries, podiums, whiteboards, ColorPreview and MaterialChanger: stand 1's contents in its zone,
/// signed in as boris (its admin), against a fresh cloud API stand-in per test.
/// </summary>
public class StandTests : IDisposable
{
    /// <summary>
    /// Static, so every test in the class reuses it; the first Connect starts it and later tests
    /// join the same relay.
    /// </summary>
    private static RelayServer s_relay;
    private readonly CloudApiServer _server;
    private readonly ExhibitionBehaviour _exhibition;
    private readonly Zone _zone;

    public StandTests()
    {
        // Resetting first keeps objects left by an earlier test out of this one.
        EngineHost.Reset();
        _server = ServersHost.StartCloudApi(ServersHost.DataFolder, 0);
        // Both links use the port read back from this test's server, so the client only ever
        // reaches its own server.
        LanrolinApplication.Settings.CloudApiLink = $"http://127.0.0.1:{_server.Port}/api/";
        LanrolinApplication.Settings.AdminLink = $"http://127.0.0.1:{_server.Port}/admin/site/";
        var app = new GameObject("Application");
        app.AddComponent<LanrolinCloudProvider>();
        app.AddComponent<PCInputActionsProvider>();
        app.AddComponent<LanrolinApplication>();
        var go = new GameObject("Exhibition");
        // Added disabled, so the component is on the object but its update methods don't run.
        go.AddComponent<LanrolinCloudMessageListener>().enabled = false;
        _exhibition = go.AddComponent<ExhibitionBehaviour>();
        Set(_exhibition, "_ui", new GameObject("Canvas").AddComponent<ExhibitionUI>());
        // Sign-in runs through frames to completion; if Item1 is false the constructor throws and
        // no test in the class runs.
        Assert.True(EngineHost.RunUntil(Cloud.TryInitialize("boris", "boris-pass")).Item1);
        _zone = new GameObject("Stand 1").AddComponent<Zone>();
        // Id 1 is the stand id the upload window carries and the second int of every zone message
        // in the rule tests.
        Set(_zone, "_id", 1);
    }

    /// <summary>
    /// Read through the instance on each use, so it always follows the application built by the
    /// current constructor.
    /// </summary>
    private static LanrolinCloudProvider Cloud => LanrolinApplication.Instance.CloudProvider;

    // The loop's context leaves this pool thread first, or work run on it later would wait for frames.
    public void Dispose()
    {
        EngineHost.Reset();
        SynchronizationContext.SetSynchronizationContext(null);
        // The server stops only after the engine has been reset.
        _server.Stop();
    }

    [Fact]
    public void Gallery_PictureThenPdfPagesSettingsFullscreenAndUploadWindow()
    {
        StandScreenGalery galery = ExampleScene.AddGalery(_zone);
        var photo = Get<StandGaleryPhotoPlayer>(galery, "_photoPlayer");
        var pdf = Get<StandGaleryPDFPlayer>(galery, "_pdfPlayer");
        // The first resource is a picture; the wait ends once it reaches the photo screen's
        // sprite.
        Until(() => Get<Image>(photo, "_screen").sprite != null);
        Assert.True(photo.IsOpened && !pdf.IsOpened && Get<TextMeshProUGUI>(photo, "_photoNameField").text == "Poster");

        galery.OnSettingsClick();
        var window = Get<StandGalerySettingsWindow>(galery, "_settingsWindow");
        List<GaleryResourceView> rows = Get<List<GaleryResourceView>>(window, "_resourceViews");
        // Signed in as boris, the admin block shows and the second row's toggle can be clicked.
        Assert.True(window.IsOpened && Get<GameObject>(window, "_adminControlsBlock").activeInHierarchy && Toggle(rows[1]).interactable);
        Assert.Equal(new[] { "Poster", "Brochure" }, rows.Select(r => Get<TextMeshProUGUI>(r, "_nameField").text));
        // The click swaps the photo player for the PDF player; the three pages load over frames,
        // hence the wait.
        Toggle(rows[1]).OnPointerClick(null);
        Until(() => pdf.IsDocumentLoaded);
        Assert.True(pdf.IsOpened && !photo.IsOpened && Toggle(rows[1]).isOn && !Toggle(rows[0]).isOn && pdf.PageCount == 3);
        // From page index 0, next gives 1, and the viewer's own page index follows.
        pdf.OnNextPage();
        Assert.True(pdf.PageIndex == 1 && Get<Paroxe.PdfRenderer.PDFViewer>(pdf, "Viewer").CurrentPageIndex == 1);

        RectTransform[] views = Get<RectTransform[]>(galery, "_playersViews");
        // Fullscreen moves every player view under the fullscreen window; leaving it puts each
        // back under the gallery's screen.
        galery.OnFullscreenClick(true);
        var fullscreen = Get<StandGaleryFullscreenWindow>(galery, "_fullscreenWindow");
        Assert.True(fullscreen.IsOpened && views.All(v => v.parent == fullscreen.transform));
        galery.OnFullscreenClick(false);
        Assert.True(!fullscreen.IsOpened && views.All(v => v.parent == Get<RectTransform>(galery, "_screen")));

        window.OnUploadFileClick();
        // Last takes the most recently added upload window under the exhibition UI.
        UploadFileWindow upload = Get<ExhibitionUI>(_exhibition, "_ui").GetComponentsInChildren<UploadFileWindow>().Last();
        // The window carries type "present", stand 1 and slot 0.
        Assert.Equal(("present", 1, 0), (Get<string>(upload, "_type"), Get<int>(upload, "_standId"), Get<int>(upload, "_slot")));
    }

    [Fact]
    public void Podium_ChosenModelAnimationsViewerAndAFileThatCantBeRead()
    {
        ModelPodium podium = ExampleScene.AddPodium(_zone);
        // The stand starts with a single model, listed as "Triangle".
        Until(() => Resources(podium).Count == 1);
        // The GLB goes up as type "3d" to stand 1, slot 0, named "Arm"; reloading adds its row as
        // the second.
        EngineHost.RunUntil(Cloud.TryUploadFile(AnimatedModel(), "3d", 1, 0, "Arm"));
        EngineHost.RunUntil(podium.ReloadResources());
        podium.OnSettingsClick();
        var window = Get<PodiumSettingsWindow>(podium, "_settingsWindow");
        List<PodiumResourceView> rows = Get<List<PodiumResourceView>>(window, "_resourceViews");
        Assert.Equal(new[] { "Triangle", "Arm" }, rows.Select(r => Get<TextMeshProUGUI>(r, "_resourceNameField").text));
        Toggle(rows[1]).OnPointerClick(null);
        // Right after the click, before any frame, the podium reports loading and the row shows
        // its loading animation.
        Assert.True(podium.IsModelLoading && Get<GameObject>(rows[1], "_loadingAnimation").activeInHierarchy);
        Until(() => !podium.IsModelLoading);
        GameObject model = Get<Transform>(podium, "_modelPlace").GetChild(0).gameObject;
        // The collider fits the box's corners: x and z run from -1 to 1 and y from 0 to 2, giving
        // 2 on each axis.
        Assert.Equal(new Vector3(2f, 2f, 2f), model.GetComponent<BoxCollider>().size);
        Assert.True(model.GetComponent<Rigidbody>() != null && model.GetComponent<InteractiveBehaviour>() != null);
        Assert.True(Get<GameObject>(rows[1], "_animationButton").activeInHierarchy && !Get<GameObject>(rows[1], "_loadingAnimation").activeInHierarchy);
        Animation animation = model.GetComponent<Animation>();
        RectTransform clips = Get<RectTransform>(window, "_animationsContainer");
        Func<bool[]> highlights = () => Enumerable.Range(0, clips.childCount).Select(i => Get<GameObject>(clips.GetChild(i).GetComponent<AnimationRow>(), "_highlight").activeInHierarchy).ToArray();
        // After loading, only the first clip's row is highlighted.
        Assert.Equal(new[] { true, false }, highlights());
        // Reopened, the window is a new one, and the one it replaced hears no more of the clips.
        PodiumSettingsWindow old = window;
        podium.OnSettingsClick();
        EngineHost.Frame();
        window = Get<PodiumSettingsWindow>(podium, "_settingsWindow");
        clips = Get<RectTransform>(window, "_animationsContainer");

        window.OnPlayingAnimationStateSwitch(true);
        // Turning play on runs "Spin" at speed 1; turning it off leaves the clip enabled at speed
        // 0, a pause rather than a stop.
        Assert.True(animation["Spin"].enabled && animation["Spin"].speed == 1f && Get<LanrolinToggle>(window, "_playSwitchToggle").isOn);
        Assert.False(Get<LanrolinToggle>(old, "_playSwitchToggle").isOn);
        window.OnPlayingAnimationStateSwitch(false);
        Assert.True(animation["Spin"].enabled && animation["Spin"].speed == 0f && !Get<LanrolinToggle>(window, "_playSwitchToggle").isOn);
        // Clicking the second clip row plays "Wave", disables "Spin" and moves the highlight.
        clips.GetChild(1).GetComponent<AnimationRow>().OnPointerClick(null);
        Assert.True(animation["Wave"].enabled && !animation["Spin"].enabled);
        Assert.Equal(new[] { false, true }, highlights());
        window.OnStopAnimationClick();
        Assert.False(animation.isPlaying);

        var viewer = Get<ModelViewerWindow>(podium, "_modelViewer");
        // The viewer shows a copy under a wrapper; the copy has no InteractiveBehaviour or
        // Rigidbody, and its y of -1 is minus half the box's 2 m height.
        podium.OnOpenModelViewerClick();
        EngineHost.Frame();
        Transform wrap = Get<Transform>(viewer, "_modelPlace").GetChild(0);
        Transform copy = wrap.GetChild(0);
        Assert.True(viewer.IsOpened && copy.GetComponent<InteractiveBehaviour>() == null && copy.GetComponent<Rigidbody>() == null);
        Assert.True(copy.localPosition.y == -1f && Get<RectTransform>(viewer, "_animationsContainer").childCount == 2);
        PCInputActionsProvider input = LanrolinApplication.Instance.InputProvider;
        // With scroll speed 5, a 40-pixel drag with the left button held and one scroll step up
        // must turn the wrapper by more than a degree and shrink it below 1 within 0.2 s.
        Set(input, "_mouseScrollSpeed", 5f);
        Mouse.current.leftButton.isPressed = true;
        input.OnRawLookDelta(new InputAction.CallbackContext(InputActionPhase.Performed, new Vector2(40f, 0f)));
        Mouse.current.leftButton.isPressed = false;
        input.OnScroll(new InputAction.CallbackContext(InputActionPhase.Performed, new Vector2(0f, 1f)));
        EngineHost.RunFor(0.2f);
        Assert.True(Quaternion.Angle(Quaternion.identity, wrap.localRotation) > 1f && wrap.localScale.x < 1f);

        string obj = Path.Combine(Path.GetTempPath(), "arm.obj");
        // The text is a single triangle in OBJ form; uploaded as "3d", it becomes the third row.
        File.WriteAllText(obj, "v 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\n");
        EngineHost.RunUntil(Cloud.TryUploadFile(obj, "3d", 1, 0, "Arm, as OBJ"));
        EngineHost.RunUntil(podium.ReloadResources());
        rows = Get<List<PodiumResourceView>>(Get<PodiumSettingsWindow>(podium, "_settingsWindow"), "_resourceViews");
        Toggle(rows[2]).OnPointerClick(null);
        // A loading model keeps the selection.
        Toggle(rows[0]).OnPointerClick(null);
        // Clicking row 0 while row 2 is still loading leaves row 0 unselected.
        Assert.False(Toggle(rows[0]).isOn);
        Until(() => !podium.IsModelLoading);
        // After the failed load the row's name turns red, its loading animation is off, the Arm
        // row is no longer selected and the model place is empty.
        Assert.Equal(Color.red, Get<TextMeshProUGUI>(rows[2], "_resourceNameField").color);
        Assert.False(Get<GameObject>(rows[2], "_loadingAnimation").activeInHierarchy || Toggle(rows[1]).isOn);
        Assert.Equal(0, Get<Transform>(podium, "_modelPlace").childCount);
    }

    [Fact]
    public void Whiteboard_ColourAndPicturePagesTabsDeletionAndHover()
    {
        // 3 is the content id that the whiteboard's messages carry as their third int.
        GalleryController board = ExampleScene.AddContent<GalleryController>(_zone, 3);
        EngineHost.Frame();
        var panel = Get<WhiteboardPageCreatePanel>(board, "_createPanel");
        Image view = Get<Image>(board, "_pageView");
        Transform tabs = Get<Transform>(board, "_tabsContainer");
        board.OnAddPageClick();
        var blue = new GameObject("Blue").AddComponent<LanrolinToggle>();
        var swatch = new GameObject("Swatch").AddComponent<Image>();
        swatch.transform.SetParent(blue.transform);
        swatch.color = Blue;
        // The colour is taken from the swatch image placed under the toggle.
        panel.OnColorChanged(blue);
        panel.OnCreatePageClick();
        // A colour page is 1920 pixels wide and filled with the colour; its first pixel is checked
        // against Blue.
        Assert.True(view.sprite.texture.width == 1920 && view.sprite.texture.GetPixels()[0].Equals(Blue));
        board.OnAddPageClick();
        // The picture's path and a newline go on standard input before the pick, for the picker to
        // read.
        Console.SetIn(new StringReader(Picture + "\n"));
        panel.OnPickBackgroundImageClick();
        Until(() => Get<Image>(panel, "_backgroundImagePreview").sprite != null);
        panel.OnCreatePageClick();
        // A picture page takes the picture's own width, 16.
        Assert.Equal(16, view.sprite.texture.width);
        WhiteboardTab[] tab = tabs.GetComponentsInChildren<WhiteboardTab>();
        // A colour page's tab reads "New page"; a picture page's tab reads the file name without
        // its extension.
        Assert.Equal(new[] { "New page", "picture" }, tab.Select(t => Get<TMP_Text>(t, "_nameField").text));
        Func<bool[]> selected = () => tab.Select(t => Get<LanrolinToggle>(t, "_toggle").isOn).ToArray();
        // The page created last is the selected tab.
        Assert.Equal(new[] { false, true }, selected());
        tab[0].OnSelectChangeClick(true);
        Assert.True(selected()[0] && !selected()[1] && view.sprite.texture.width == 1920);
        tab[0].OnDeleteClick();
        // Deleting asks a question first; answering yes through the UI and stepping one frame
        // leaves one tab and an empty view.
        Get<ExhibitionUI>(_exhibition, "_ui").OnQuestionYesClick();
        EngineHost.Frame();
        Assert.True(tabs.childCount == 1 && view.sprite == null);

        // The opener shows the controls, the other part hides them.
        WhiteboardHoverReactorChild opener = Hover(board, true), part = Hover(board, false);
        opener.SetPointerOnUIStatus(true);
        part.SetPointerOnUIStatus(true);
        opener.SetPointerOnUIStatus(false);
        Assert.True(Get<GameObject>(board, "_controls").activeInHierarchy);
        part.SetPointerOnUIStatus(false);
        Assert.False(Get<GameObject>(board, "_controls").activeInHierarchy);
    }

    [Fact]
    public void ColorPreviewFollowsThePickerAndMaterialChangerSwapsTheMesh()
    {
        var go = new GameObject("Picker");
        ColorPicker picker = go.AddComponent<ColorPicker>();
        picker.color = Color.red;
        ColorPreview preview = go.AddComponent<ColorPreview>();
        preview.colorPicker = picker;
        // One frame lets the preview take the picker's starting colour.
        EngineHost.Frame();
        Assert.Equal(Color.red, preview.previewGraphic.color);
        picker.color = Blue;
        // After that first frame, a change to the picker shows in the preview with no further
        // frame.
        Assert.Equal(Blue, preview.previewGraphic.color);

        MaterialChanger changer = go.AddComponent<MaterialChanger>();
        changer.From.sharedMesh = new Mesh();
        // From gets a new mesh and a copy of To's material, so the equality checks below compare
        // the very objects assigned.
        changer.From.sharedMaterial = new Material(changer.To.material);
        changer.Change();
        Assert.True(changer.To.enabled && changer.To.sharedMesh == changer.From.sharedMesh && changer.To.sharedMaterial == changer.From.sharedMaterial);

        // NetworkStream: a block longer than 255 bytes, and the field after it.
        var stream = new Lanrolin.Network.NetworkStream();
        // 300 bytes is more than 255, and the int after it must still read back as 7 once the
        // bytes are parsed again from offset 0.
        stream.SendNext(new byte[300]);
        stream.SendNextInt(7);
        stream = new Lanrolin.Network.NetworkStream(stream.ToArray(), 0);
        Assert.Equal((300, 7), (stream.ReceiveNext().Length, stream.ReceiveNextInt()));
    }

    [Fact]
    public void Rule_PdfPagesWrapBothWaysAndTurnForEveryoneWhileSharing()
    {
        // Anna connects before the gallery exists, so she receives all of its messages.
        Peer anna = Connect();
        StandScreenGalery galery = ExampleScene.AddGalery(_zone);
        var pdf = Get<StandGaleryPDFPlayer>(galery, "_pdfPlayer");
        Until(() => Resources(galery).Count == 2);
        galery.OnChangeShareModeClick(true);
        // Turning sharing on sends a state message: type, zone 1, content 1, a share byte of 1,
        // then two ints both 0.
        Assert.Equal(Ints(State, 1, 1).Append((byte)1).Concat(Ints(0, 0)), anna.Next(State));
        Resources(galery)[1].SetSelectStatus(true);
        // Selecting the second resource changes the first of those two ints to 1.
        Assert.Equal(Ints(State, 1, 1).Append((byte)1).Concat(Ints(1, 0)), anna.Next(State));
        Until(() => pdf.IsDocumentLoaded);
        // With three pages, previous from index 0 wraps to 2, and the page message carries 2; next
        // from 2 then wraps to 0.
        pdf.OnPreviousPage();
        Assert.Equal(Ints(Message, 1, 1, 2), anna.Next(Message));
        pdf.OnNextPage();
        Assert.Equal(Ints(Message, 1, 1, 0), anna.Next(Message));
        Assert.Equal(0, pdf.PageIndex);
        // Anna's page message turns the local PDF to index 1.
        anna.Send(Ints(Message, 1, 1, 1));
        Until(() => pdf.PageIndex == 1);
        // A state with share byte 0 turns synchronization off, so her later page 2 leaves the
        // index at 1 after 0.3 s.
        anna.Send(Ints(State, 1, 1).Append((byte)0).Concat(Ints(0, 0)).ToArray());
        Until(() => !galery.EnableNetworkSynchronization);
        anna.Send(Ints(Message, 1, 1, 2));
        EngineHost.RunFor(0.3f);
        Assert.Equal(1, pdf.PageIndex);
    }

    [Fact]
    public void Rule_OneNavigatorAtATimeByTheEarliestTimestampUntilItsRelease()
    {
        Peer anna = Connect();
        ModelPodium podium = ExampleScene.AddPodium(_zone);
        Until(() => Resources(podium).Count == 1);
        podium.OnChangeShareModeClick(true);
        Resources(podium)[0].SetSelectStatus(true);
        Until(() => !podium.IsModelLoading);
        var model = Get<Transform>(podium, "_modelPlace").GetChild(0).GetComponent<InteractiveBehaviour>();
        // Starting navigation sends a transform message whose timestamp sits at byte 12, after the
        // type, zone and podium ints.
        model.OnNavigationStart();
        byte[] mine = anna.Next(Transform);
        long timestamp = BitConverter.ToInt64(mine, 12);
        Assert.True(mine.Take(12).SequenceEqual(Ints(Transform, 1, 2)) && timestamp > 0);
        // Another visitor's turn to 90 degrees: the zone, the podium, the timestamp, the rotation.
        byte[] Turn(long t, float angle = 90f)
        {
            Quaternion turn = Quaternion.Euler(0f, angle, 0f);
            // 36 bytes in all: 12 of header ints, 8 of timestamp and 16 for the rotation's x, y, z
            // and w floats.
            return Ints(Transform, 1, 2).Concat(BitConverter.GetBytes(t)).Concat(new[] { turn.x, turn.y, turn.z, turn.w }.SelectMany(BitConverter.GetBytes)).ToArray();
        }
        // A turn stamped later than the local one leaves the model free; one stamped earlier
        // blocks it.
        anna.Send(Turn(timestamp + 1000));
        EngineHost.RunFor(0.3f);
        Assert.False(Get<bool>(model, "_blocked"));
        anna.Send(Turn(timestamp - 1000));
        Until(() => Get<bool>(model, "_blocked"));
        model.OnNavigationEnd();
        // Once the local drag ends, the model turns toward her 90 degrees, checked within 60
        // degrees.
        Until(() => Quaternion.Angle(model.transform.localRotation, Quaternion.Euler(0f, 90f, 0f)) < 60f);
        // The navigator's next turns carry its same timestamp and are followed during the drag.
        anna.Send(Turn(timestamp - 1000, 180f));
        Until(() => Quaternion.Angle(model.transform.localRotation, Quaternion.Euler(0f, 180f, 0f)) < 60f);
        // A timestamp of 0 releases the model.
        anna.Send(Turn(0L));
        Until(() => !Get<bool>(model, "_blocked"));
        model.OnNavigationStart();
        // A new drag must send a later timestamp; up to 20 messages are read, skipping any that
        // still carry the old one.
        Assert.True(Enumerable.Range(0, 20).Select(i => BitConverter.ToInt64(anna.Next(Transform), 12)).First(t => t != timestamp) > timestamp);
    }

    [Fact]
    public void Rule_AResourcesTypeIsItsExtension()
    {
        // The extension's case is ignored; "jpeg" is not among the known extensions, so it reads
        // "Uncknown".
        Assert.Equal("Image Image PDF Video Uncknown", string.Join(" ", new[] { "a.JPG", "b.png", "c.Pdf", "d.mp4", "e.jpeg" }.Select(MediaResource.KnowResourceType)));
        string clip = Path.Combine(Path.GetTempPath(), "clip.mp4");
        File.WriteAllText(clip, "not played here");
        // The clip goes up as "present", yet the gallery still lists exactly two resources, an
        // image and a PDF.
        EngineHost.RunUntil(Cloud.TryUploadFile(clip, "present", 1, 0, "Clip"));
        StandScreenGalery galery = ExampleScene.AddGalery(_zone);
        Until(() => Resources(galery).Count == 2);
        Assert.True(Resources(galery).Select(r => r.GetType()).SequenceEqual(new[] { typeof(ImageResource), typeof(PDFResource) }));
        var gone = new ImageResource();
        // The link points at a file the server doesn't have; Load completes but the resource stays
        // unloaded.
        gone.Initialize($"http://127.0.0.1:{_server.Port}/nothing/gone.png");
        EngineHost.RunUntil(gone.Load());
        Assert.False(gone.IsLoaded);
    }

    [Fact]
    public void Rule_WhiteboardChangesReachTheOthersAndADeletedPagesTabGoes()
    {
        Peer anna = Connect();
        GalleryController board = ExampleScene.AddContent<GalleryController>(_zone, 3);
        EngineHost.Frame();
        Transform tabs = Get<Transform>(board, "_tabsContainer");
        var panel = Get<WhiteboardPageCreatePanel>(board, "_createPanel");
        board.OnAddPageClick();
        // Creating a page sends a message holding the page after 16 bytes, then a state message
        // with the page's id at byte 12.
        panel.OnCreatePageClick();
        var page = new WhiteboardPageInfo();
        page.Deserialize(anna.Next(Message), 16);
        int id = BitConverter.ToInt32(anna.Next(State), 12);
        Assert.True(page.Name == "New page" && page.BackgroundTexture.width == 1920 && page.Id == id);
        board.DeletePage(id);
        // A delete message is type, zone 1, content 3, then 1 and the page id.
        Assert.Equal(Ints(Message, 1, 3, 1, id), anna.Next(Message));

        page = new WhiteboardPageInfo { Id = 77, Name = "Anna's", BackgroundTexture = new Texture2D(4, 4, TextureFormat.RGBA32, false) };
        // Anna's new page uses 0 in place of the delete's 1, followed by the serialized page.
        anna.Send(Ints(Message, 1, 3, 0).Concat(page.Serialize()).ToArray());
        // The state message selects page 77, which brings its texture into the view.
        anna.Send(Ints(State, 1, 3, 77));
        Until(() => Get<Image>(board, "_pageView").sprite != null);
        Assert.Equal("Anna's", Get<TMP_Text>(tabs.GetComponentInChildren<WhiteboardTab>(), "_nameField").text);
        anna.Send(Ints(Message, 1, 3, 1, 77));
        Until(() => tabs.childCount == 0);
    }

    /// <summary>
    /// A GLB holding a 2 m box's corners and two animations, "Spin" and "Wave".
    /// </summary>
    private static string AnimatedModel()
    {
        // The mesh has six points and no indices; the two animations both act on the same node.
        var model = Gltf.ModelRoot.CreateModel();
        Gltf.Node node = model.UseScene(0).CreateNode("Arm");
        var bytes = new byte[72];
        // Eighteen floats make six xyz points, 72 bytes; together they span x and z from -1 to 1
        // and y from 0 to 2.
        Buffer.BlockCopy(new float[] { -1, 0, -1, 1, 2, 1, 1, 0, -1, -1, 2, -1, 1, 2, -1, -1, 0, 1 }, 0, bytes, 0, 72);
        Gltf.Accessor positions = model.CreateAccessor();
        positions.SetVertexData(model.UseBufferView(bytes), 0, 6, new SharpGLTF.Memory.AttributeFormat(Gltf.DimensionType.VEC3));
        node.Mesh = model.CreateMesh("Arm");
        node.Mesh.CreatePrimitive().SetVertexAccessor("POSITION", positions);
        // "Spin" turns the node over 2 s to a yaw of 3 radians; "Wave" raises it 1 unit over 1 s.
        model.CreateAnimation("Spin").CreateRotationChannel(node, new Dictionary<float, N.Quaternion> { [0] = N.Quaternion.Identity, [2] = N.Quaternion.CreateFromYawPitchRoll(3, 0, 0) });
        model.CreateAnimation("Wave").CreateTranslationChannel(node, new Dictionary<float, N.Vector3> { [0] = N.Vector3.Zero, [1] = N.Vector3.UnitY });
        // Each call writes to the same temporary path, replacing the previous file.
        string path = Path.Combine(Path.GetTempPath(), "arm.glb");
        model.SaveGLB(path);
        return path;
    }

    /// <summary>
    /// The toggle that selects a resource row, whether in a gallery window or a podium window.
    /// </summary>
    private static LanrolinToggle Toggle(Component row) => Get<LanrolinToggle>(row, "_selectedToggle");

    /// <summary>
    /// Both the gallery and the podium keep their resources in this list, so one helper serves
    /// each.
    /// </summary>
    private static List<MediaResource> Resources(NetworkContent content) => Get<List<MediaResource>>(content, "_resources");

    /// <summary>
    /// All four channels are exact, so colour equality in the asserts doesn't depend on rounding.
    /// </summary>
    private static readonly Color Blue = new Color(0f, 0f, 1f, 1f);

    private static string Picture => Path.Combine(ServersHost.DataFolder, "files", "picture.png");

    /// <summary>
    /// Kept as ints so that Ints writes each one as a four-byte message type.
    /// </summary>
    private const int Transform = (int)Protocols.MessageTypes.MODEL_TRANSFORM;
    private const int State = (int)Protocols.MessageTypes.CONTENT_STATE;
    private const int Message = (int)Protocols.MessageTypes.CONTENT_MESSAGE;

    /// <summary>
    /// Each int becomes four bytes in the machine's byte order; for example Ints(Message, 1, 1, 2)
    /// gives 16 bytes.
    /// </summary>
    private static byte[] Ints(params int[] values) => values.SelectMany(BitConverter.GetBytes).ToArray();

    private static WhiteboardHoverReactorChild Hover(GalleryController board, bool opener)
    {
        // A hover part is tied to the board and marked as the opener or not.
        var part = new GameObject("Part").AddComponent<WhiteboardHoverReactorChild>();
        Set(part, "_isOpener", opener);
        Set(part, "_realReactor", board);
        return part;
    }

    // This scene's client joins the relay; a plain connection beside it plays another visitor.
    private Peer Connect()
    {
        // The relay starts once and is reused by every later test in the class.
        s_relay = s_relay ?? ServersHost.StartRelay(0);
        // The loop's context first, as the program connects on it: xunit's own would wait for the receive loop.
        EngineHost.Frame();
        EngineHost.RunUntil(_exhibition.Multiplayer.Connect("127.0.0.1", s_relay.Port));
        // Anna's connection goes to the same port as the scene's client.
        return new Peer(s_relay.Port);
    }

    private sealed class Peer
    {
        private readonly Stream _stream;

        public Peer(int port)
        {
            // A read waiting more than 10 seconds fails with an exception instead of hanging the
            // test.
            _stream = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 10000 }.GetStream();
            // The first frame the relay sends on this connection is read and dropped, so Next only
            // sees later frames.
            Receive();
        }

        public void Send(byte[] message)
        {
            // Each message is prefixed by its length as a four-byte int, the same framing Read
            // expects.
            _stream.Write(BitConverter.GetBytes(message.Length).Concat(message).ToArray());
        }

        // The scene's next message of this type (the relay's frame: kind, sender, message).
        public byte[] Next(int type)
        {
            while (true)
            {
                byte[] frame = Receive();
                // Byte 0 holds the frame's kind, and the message's type int starts at byte 5;
                // frames of any other kind or type are dropped.
                if (frame[0] == RelayServer.Message && BitConverter.ToInt32(frame, 5) == type)
                {
                    // Only the message remains, so its type is at byte 0 and offsets like 12 and
                    // 16 count from there.
                    return frame.Skip(5).ToArray();
                }
            }
        }

        // Frames run meanwhile, so that the scene goes on and sends what is awaited.
        private byte[] Receive() => EngineHost.RunUntil(System.Threading.Tasks.Task.Run(Read));

        private byte[] Read()
        {
            var length = new byte[4];
            // ReadExactly throws if the stream ends before the length or the body is complete.
            _stream.ReadExactly(length, 0, 4);
            var frame = new byte[BitConverter.ToInt32(length, 0)];
            _stream.ReadExactly(frame, 0, frame.Length);
            return frame;
        }
    }

}
