using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using InteractiveWhiteboard;
using Lanrolin.Network;
using Servers;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Jobs 16, 17 and 18 and the small scene scripts of job 20 that go with them: the stand contents
/// in stand 1's zone as the scene joins them, signed in as boris (admin of stand 1), against the
/// cloud API stand-in started in-process (a fresh one per test).
/// </summary>
public class StandTests : IDisposable
{
    private readonly CloudApiServer _server;
    private readonly ExhibitionBehaviour _exhibition;
    private readonly Zone _zone;

    public StandTests()
    {
        EngineHost.Reset();
        _server = ServersHost.StartCloudApi(ServersHost.DataFolder, 0);
        LanrolinApplication.Settings.CloudApiLink = $"http://127.0.0.1:{_server.Port}/api/";
        LanrolinApplication.Settings.AdminLink = $"http://127.0.0.1:{_server.Port}/admin/site/";
        var app = new GameObject("Application");
        app.AddComponent<LanrolinCloudProvider>();
        app.AddComponent<PCInputActionsProvider>();
        app.AddComponent<LanrolinApplication>();
        var go = new GameObject("Exhibition");
        go.AddComponent<LanrolinCloudMessageListener>().enabled = false;
        _exhibition = go.AddComponent<ExhibitionBehaviour>();
        Set(_exhibition, "_ui", new GameObject("Canvas").AddComponent<ExhibitionUI>());
        Assert.True(EngineHost.RunUntil(Cloud.TryInitialize("boris", "boris-pass")).Item1);
        _zone = new GameObject("Stand 1").AddComponent<Zone>();
        Set(_zone, "_id", 1);
    }

    private static LanrolinCloudProvider Cloud => LanrolinApplication.Instance.CloudProvider;

    public void Dispose()
    {
        EngineHost.Reset();
        _server.Stop();
    }

    [Fact]
    public void Job16_Gallery_PictureThenPdfPagesSettingsFullscreenAndUpload()
    {
        StandScreenGalery galery = AddGalery();
        var photo = Get<StandGaleryPhotoPlayer>(galery, "_photoPlayer");
        var pdf = Get<StandGaleryPDFPlayer>(galery, "_pdfPlayer");
        Until(() => Get<Image>(photo, "_screen").sprite != null);
        Assert.True(photo.IsOpened && !pdf.IsOpened);
        Assert.Equal("Poster", Get<TextMeshProUGUI>(photo, "_photoNameField").text);
        Assert.Equal(16, Get<Image>(photo, "_screen").sprite.texture.width);

        galery.OnSettingsClick();
        var window = Get<StandGalerySettingsWindow>(galery, "_settingsWindow");
        List<GaleryResourceView> rows = Get<List<GaleryResourceView>>(window, "_resourceViews");
        Assert.True(window.IsOpened && Get<GameObject>(window, "_adminControlsBlock").activeInHierarchy);
        Assert.Equal(new[] { "Poster", "Brochure" }, rows.Select(r => Get<TextMeshProUGUI>(r, "_nameField").text));
        Assert.Equal(new[] { true, false }, rows.Select(r => Toggle(r).isOn));
        Toggle(rows[1]).OnPointerClick(null);
        Until(() => pdf.IsDocumentLoaded);
        Assert.True(pdf.IsOpened && !photo.IsOpened && Toggle(rows[1]).isOn && !Toggle(rows[0]).isOn);
        Assert.Equal(3, pdf.PageCount);
        pdf.OnNextPage();
        Assert.Equal(1, pdf.PageIndex);
        Assert.Equal(1, Get<Paroxe.PdfRenderer.PDFViewer>(pdf, "Viewer").CurrentPageIndex);

        RectTransform[] views = Get<RectTransform[]>(galery, "_playersViews");
        galery.OnFullscreenClick(true);
        var fullscreen = Get<StandGaleryFullscreenWindow>(galery, "_fullscreenWindow");
        Assert.True(fullscreen.IsOpened && views.All(v => v.parent == fullscreen.transform));
        galery.OnFullscreenClick(false);
        Assert.True(!fullscreen.IsOpened && views.All(v => v.parent == Get<RectTransform>(galery, "_screen")));

        window.OnUploadFileClick();
        UploadFileWindow upload = Get<ExhibitionUI>(_exhibition, "_ui").GetComponentsInChildren<UploadFileWindow>().Last();
        Assert.Equal(("present", 1, 0), (Get<string>(upload, "_type"), Get<int>(upload, "_standId"), Get<int>(upload, "_slot")));
        string file = Path.Combine(Path.GetTempPath(), "stand-upload.png");
        File.Copy(Path.Combine(ServersHost.DataFolder, "files", "picture.png"), file, true);
        EngineHost.RunUntil(Cloud.TryUploadFile(file, "present", 1, 0, "Floor plan"));
        EngineHost.RunUntil(galery.ReloadResources());
        Until(() => Get<StandGalerySettingsWindow>(galery, "_settingsWindow") != window);
        rows = Get<List<GaleryResourceView>>(Get<StandGalerySettingsWindow>(galery, "_settingsWindow"), "_resourceViews");
        Assert.Equal(new[] { false, true, false }, rows.Select(r => Toggle(r).isOn));
        Assert.Equal("Floor plan", Get<TextMeshProUGUI>(rows[2], "_nameField").text);
    }

    private StandScreenGalery AddGalery()
    {
        StandScreenGalery galery = AddContent<StandScreenGalery>(1);
        var pdf = Get<StandGaleryPDFPlayer>(galery, "_pdfPlayer");
        Get<StandScreenGalery>(pdf, "_parentGalery").gameObject.SetActive(false);
        Set(pdf, "_parentGalery", galery);
        var photo = Get<StandGaleryPhotoPlayer>(galery, "_photoPlayer");
        Set(galery, "_playersViews", new[] { photo.gameObject.AddComponent<RectTransform>(), pdf.gameObject.AddComponent<RectTransform>() });
        var window = Get<StandGalerySettingsWindow>(galery, "_settingsWindowPrefab");
        window.gameObject.SetActive(false);
        Set(window, "_resourceViewPrefab", new GameObject("Row").AddComponent<GaleryResourceView>());
        return galery;
    }

    /// <summary>
    /// A stand content in stand 1's zone, registered with it as the zone's contents are.
    /// </summary>
    private T AddContent<T>(int id) where T : NetworkContent
    {
        T content = new GameObject(typeof(T).Name).AddComponent<T>();
        content.transform.SetParent(_zone.transform, false);
        content.Initialize(_zone, id);
        return content;
    }

    private static LanrolinToggle Toggle(Component row) => Get<LanrolinToggle>(row, "_selectedToggle");

    private static void Until(Func<bool> condition)
    {
        DateTime end = DateTime.Now.AddSeconds(20);
        while (!condition())
        {
            Assert.True(DateTime.Now < end, "Timed out.");
            Thread.Sleep(5);
            EngineHost.Frame();
        }
    }

    private static T Get<T>(object target, string name) => (T)Field(target, name).GetValue(target);

    private static void Set(object target, string name, object value) => Field(target, name).SetValue(target, value);

    private static FieldInfo Field(object target, string name)
    {
        for (Type t = target.GetType(); ; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null)
            {
                return f;
            }
        }
    }
}
