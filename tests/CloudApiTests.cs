using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Servers;
using UnityEngine;
using Xunit;

/// <summary>
/// Sign-in, exhibition data, account actions and the chat's cloud calls, through LanrolinCloudProvider
/// on the application object, against the cloud API started on a free loopback port.
/// </summary>
public class CloudApiTests : IDisposable
{
    private readonly CloudApiServer _server;
    private readonly LanrolinCloudProvider _cloud;

    public CloudApiTests()
    {
        EngineHost.Reset();
        _server = ServersHost.StartCloudApi(ServersHost.DataFolder, 0);
        string root = $"http://127.0.0.1:{_server.Port}/";
        LanrolinApplication.Settings.CloudApiLink = root + "api/";
        LanrolinApplication.Settings.AdminLink = root + "admin/site/";
        LanrolinApplication.Settings.CatalogApiLink = root + "catalog/";
        GameObject application = new GameObject("Application");
        application.AddComponent<LanrolinApplication>();
        _cloud = application.AddComponent<LanrolinCloudProvider>();
        application.AddComponent<PCInputActionsProvider>();
    }

    public void Dispose()
    {
        EngineHost.Reset();
        _server.Stop();
    }

    /// <summary>
    /// Two overloads let calls with and without a result both go through RunUntil.
    /// </summary>
    private T Run<T>(Task<T> task)
    {
        return EngineHost.RunUntil(task);
    }

    private void Run(Task task)
    {
        EngineHost.RunUntil(task);
    }

    [Fact]
    public void SignInLoadsProfileExhibitionsAndBunny()
    {
        // Console output is captured during sign-in so the test can check the access token is
        // never written to it. The writer is restored before any assertion can throw.
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        (bool ok, string error) = Run(_cloud.TryInitialize("anna", "anna-pass"));
        Console.SetOut(console);

        Assert.True(ok, error);
        Assert.DoesNotContain(_cloud.Token, log.ToString());
        Assert.Equal("anna", _cloud.LocalUserProfile.CommunicationId);
        Assert.True(_cloud.LocalUserProfile.IsExhibitionAdmin);
        List<ExhibitionData> exhibitions = _cloud.AvaliableExhibitions;
        Assert.Equal(2, exhibitions.Count);
        // The two exhibitions must come back in ascending order of exhibition type.
        Assert.True(exhibitions[0].ExhibitionType <= exhibitions[1].ExhibitionType);
        Assert.All(exhibitions, exhibition => Assert.NotEmpty(exhibition.Locations));

        _cloud.PickUpBunny();
        // PickUpBunny does not wait for its request, so it is given time to arrive first.
        EngineHost.RunFor(0.5f);
        Assert.True(Run(_cloud.HasBunny()));

        // A second provider signs in with the first one's token and must see the bunny, showing
        // the pick-up was stored on the server and not only in the first provider.
        LanrolinCloudProvider again = new GameObject("Again").AddComponent<LanrolinCloudProvider>();
        Assert.True(Run(again.TryInitialize(_cloud.Token)).Item1);
        EngineHost.RunFor(0.5f);
        Assert.True(again.LocalUserProfile.HasBunny);
    }

    [Fact]
    public void WrongPasswordOrTokenReturnsTheServersMessage()
    {
        // A password sign-in and a token sign-in both fail on the same provider. Each returns
        // false with the server's text, and neither leaves a profile behind.
        Assert.Equal((false, "Wrong login or password"), Run(_cloud.TryInitialize("anna", "nope")));
        Assert.Null(_cloud.LocalUserProfile);
        Assert.Equal((false, "Invalid access token"), Run(_cloud.TryInitialize("not-a-token")));
        Assert.Null(_cloud.LocalUserProfile);
    }

    [Fact]
    public void ExhibitionDataIsBrowsedDownToThePodiumModels()
    {
        Run(_cloud.TryInitialize("boris", "boris-pass"));
        Assert.Single(_cloud.AvaliableExhibitions);

        (ExhibitionData missing, string error) = Run(_cloud.TryInviteToExhibitionByCode("NOPE"));
        Assert.Null(missing);
        Assert.Equal("Exhibition was not found", error);
        ExhibitionData invited = Run(_cloud.TryInviteToExhibitionByCode("PREVIEW-2")).Item1;
        Assert.Equal(2, invited.Id);

        ExhibitionData exhibition = Run(_cloud.TryGetExhibitionInfo(1));
        // The holding id in the exhibition info must match the signed-in profile's.
        Assert.Equal(exhibition.current_user_holding_id, _cloud.LocalUserProfile.current_user_holding_id);
        LocationData location = Run(_cloud.TryGetLocationInfo(exhibition.Locations[0].id));
        List<int> spots = new List<int>();
        // TryGetSpotsList and TryGetStandsList fill the list passed in and report success as a
        // bool.
        Assert.True(Run(_cloud.TryGetSpotsList(location.id, spots)));
        Assert.Equal(new[] { 1, 2 }, spots);
        Assert.Equal(1, Run(_cloud.TryGetSpotData(1)).id);
        List<StandData> stands = new List<StandData>();
        Assert.True(Run(_cloud.TryGetStandsList(1, stands)));
        StandData stand = Run(_cloud.TryGetStandData(stands[0].id));
        Assert.Equal("3001", stand.Sip_number);
        // A stand id the server lacks gives null.
        Assert.Null(Run(_cloud.TryGetStandData(999)));

        // The stand has one 2D gallery with a picture and a PDF, and one 3D podium with a glTF
        // model. Only the ends of the URLs are compared.
        MediaGalery2D galery = Run(_cloud.TryGetMediaGaleries(stand.id)).Single();
        List<string> pictures = Run(_cloud.TryGetMediaObjects(galery.id)).Select(item => item.url).ToList();
        Assert.Contains(pictures, url => url.EndsWith("picture.png"));
        Assert.Contains(pictures, url => url.EndsWith("brochure.pdf"));
        MediaGalery3D podium = Run(_cloud.TryGetPodiums(stand.id)).Single();
        Assert.EndsWith("triangle.gltf", Run(_cloud.TryGetPodiumObjects(podium.id)).Single().url);
    }

    [Fact]
    public void AccountActionsAreRecordedByTheServer()
    {
        Run(_cloud.TryInitialize("anna", "anna-pass"));

        // These calls are not waited on, so the half second of RunFor below gives their requests
        // time to arrive.
        _cloud.UpdateAvatar("recipe-1");
        _cloud.Metric_ExhibitionEnter(1);
        _cloud.Metric_ExhibitionExit(1);
        Run(_cloud.AddUserToFavorite("2", "colleague"));
        EngineHost.RunFor(0.5f);

        // The enter and exit metrics are stored as two visit records.
        Assert.Equal(2, _server.Store.Visits.Count);
        // Signing in again with the token reloads the profile from the server, so the avatar and
        // favorite are read back from what was stored.
        Run(_cloud.TryInitialize(_cloud.Token));
        Assert.Equal("recipe-1", _cloud.LocalUserProfile.avatar_data);
        Assert.Equal("2", _cloud.FavoriteUsers.Single().user_id);
    }

    [Fact]
    public void ChatCallsReachTheServerAndInvalidJsonIsSentAgain()
    {
        Run(_cloud.TryInitialize("anna", "anna-pass"));
        _server.Store.InvalidJsonReplies = 2;

        Run(_cloud.SendMessageToRoom("anna", "3001", "hello room"));
        Run(_cloud.SendMessageToDirrect("anna", "boris", "hello boris"));
        Assert.Equal(2, _server.Store.Messages.Count);
        // The result is cast to string. The room's history must hold the room message but not the
        // direct one.
        string history = (string)Run(_cloud.GetRoomMessageHistory("anna", "3001", 10));
        Assert.Contains("hello room", history);
        Assert.DoesNotContain("hello boris", history);

        SipGroupInfo group = Run(_cloud.CreateChatGroup("Team"));
        Run(_cloud.UpdateChatGroup(group.id, "Team 2", "101", false));
        Run(_cloud.AddUserToConferenceRoom("102", group.id, false));
        Run(_cloud.ReloadSIP());
        // The room info is turned into a JObject so its data.display_name field can be read.
        JObject info = JObject.FromObject(Run(_cloud.GetConferenceroomInfo(group.id)));
        Assert.Equal("Team 2", (string)info["data"]["display_name"]);
        Assert.Equal(2, _server.Store.RoomMembers[group.id].Count);
        // The server counts ReloadSIP calls, and exactly one was made.
        Assert.Equal(1, _server.Store.SipReloads);
    }
}
