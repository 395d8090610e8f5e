/*
 * Wraps a cloud REST API for a Unity client. It signs in or accepts a token, loads the user
 * profile, exhibitions and favourite contacts, then serves per-item lookups, uploads, metrics and
 * chat calls. Every call that sends a request goes through GetApiRequest, which parses JSON into a
 * typed wrapper whose status flag and data the callers check, or through PostApiRequest, which
 * returns the raw response text. Both attach the public-key-pinning certificate handler declared
 * at the end of the file. The access token and the last error message are shared state: the token
 * is stored at sign-in and put into most query strings, and the message is cleared at the start of
 * every request and set by many callers on failure. TryInitialize must finish before the other
 * calls, since they need the token and some need LocalUserProfile.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

public class LanrolinCloudProvider : MonoBehaviour
{
    /// <summary>
    /// Set either by a successful sign-in or directly by the token overload of TryInitialize; it
    /// goes into the query string of most requests, so those requests carry an empty token until
    /// one of the two has run.
    /// </summary>
    private string _cloudApiAccesToken = string.Empty;
    /// <summary>
    /// Cleared by GetApiRequest and PostApiRequest at the start of every request and filled by
    /// callers afterwards, so it reflects only the most recent request, not the first failure.
    /// </summary>
    private string _errorMessage = string.Empty;

    /// <summary>
    /// Null until TryGetProfile succeeds, and TryInitialize resets it first; UpdateAvatar,
    /// TryGetExhibitionInfo(int) and CreateChatGroup read it without a null check, so they need a
    /// finished initialization.
    /// </summary>
    private UserProfile _userProfile;
    public UserProfile LocalUserProfile
    {
        get { return _userProfile; }
    }

    /// <summary>
    /// Rebuilt by TryGetExhibitions: cleared, then filled by the per-exhibition requests in the
    /// order they complete, then sorted by type.
    /// </summary>
    private List<ExhibitionData> _avaliableExhibitions = new();
    public List<ExhibitionData> AvaliableExhibitions
    {
        get { return _avaliableExhibitions; }
    }

    public string Token
    {
        get { return _cloudApiAccesToken; }
    }

    /// <summary>
    /// Replaced as a whole by UpdateFavoriteUsersList on a good response and kept unchanged
    /// otherwise; AddUserToFavorite does not touch it.
    /// </summary>
    public List<FavoriteUser> FavoriteUsers = new();

    #region// интерфейс доступа к облачному провайдеру
    /// <summary>
    /// Sign-in path: token, then profile, then exhibitions, then favourites. Exhibitions are still
    /// loaded when the profile step failed, but favourites only when both succeeded. The returned
    /// message is whatever the last request left in _errorMessage.
    /// </summary>
    public async Task<(bool, string)> TryInitialize(string login, string password)
    {
        _errorMessage = string.Empty;
        _userProfile = null;
        bool hasAccess = await TryAuthorization(login, password);
        if (hasAccess)
        {
            bool profileSuccess = await TryGetProfile();
            if (!profileSuccess) hasAccess = false;
            bool exhSuccess = await TryGetExhibitions();
            if (!exhSuccess) hasAccess = false;
            if (hasAccess) await UpdateFavoriteUsersList();
        }
        return (hasAccess, _errorMessage);
    }

    /// <summary>
    /// Token path: stores the given token unchecked and lets the profile request decide whether it
    /// works. Exhibitions are not loaded here, so AvaliableExhibitions keeps its previous content
    /// unless TryGetExhibitions is called.
    /// </summary>
    public async Task<(bool, string)> TryInitialize(string cloudToken)
    {
        _errorMessage = string.Empty;
        _userProfile = null;
        _cloudApiAccesToken = cloudToken;
        bool hasAccess = true;
        if (hasAccess)
        {
            bool profileSuccess = await TryGetProfile();
            if (!profileSuccess) hasAccess = false;
            if (hasAccess) await UpdateFavoriteUsersList();
        }
        return (hasAccess, _errorMessage);
    }

    /// <summary>
    /// Fire-and-forget through async void: the local profile takes the new recipe before the
    /// request is sent and keeps it whatever the server answers, and callers cannot await the call
    /// or see a failure.
    /// </summary>
    public async void UpdateAvatar(string recipeString)
    {
        _userProfile.avatar_data = recipeString;
        WWWForm form = new();
        form.AddField("data", recipeString);
        string uri = LanrolinApplication.CLOUD_API_LINK + $"updateavatar/?access-token={_cloudApiAccesToken}";
        await PostApiRequest(uri, form);
    }

    /// <summary>
    /// Fire-and-forget visit metric whose response is only logged; Metric_ExhibitionExit below
    /// sends the same form to the leave endpoint.
    /// </summary>
    public async void Metric_ExhibitionEnter(int exhibitionID)
    {
        WWWForm form = new();
        form.AddField("id", exhibitionID);
        string uri = LanrolinApplication.CLOUD_API_LINK + $"visit/?access-token={_cloudApiAccesToken}";
        await PostApiRequest(uri, form);
    }

    public async void Metric_ExhibitionExit(int exhibitionID)
    {
        WWWForm form = new();
        form.AddField("id", exhibitionID);
        string uri = LanrolinApplication.CLOUD_API_LINK + $"leave/?access-token={_cloudApiAccesToken}";
        await PostApiRequest(uri, form);
    }
    #endregion// интерфейс доступа к облачному провайдеру

    #region// вспомогательные методы
    /// <summary>
    /// Login and password are sent in the form body of a POST request. A null or unparseable
    /// response is reported as no response.
    /// </summary>
    private async Task<bool> TryAuthorization(string login, string password)
    {
        string uri = LanrolinApplication.CLOUD_API_LINK + "token/";
        WWWForm form = new();
        form.AddField("username", login);
        form.AddField("password", password);
        AuthorizationResponce apiResponce = await GetApiRequest<AuthorizationResponce>(uri, form);

        if (apiResponce == null)
        {
            _errorMessage = "No responce from the server";
            return false;
        }

        if (apiResponce.status == true)
        {
            // The token is read by key from the response data and replaces any earlier token;
            // every later request uses it from here on.
            _cloudApiAccesToken = apiResponce.data["token"];
            return true;
        }

        // A negative status keeps the server's own message so TryInitialize can return it.
        _errorMessage = apiResponce.message;
        return false;
    }

    private async Task<bool> TryGetProfile()
    {
        string uri = LanrolinApplication.CLOUD_API_LINK + $"profile/?access-token={_cloudApiAccesToken}";
        var apiResponce = await GetApiRequest<ProfileResponce>(uri);

        // The null-conditional sends a missing or unparseable response to the failure branch,
        // where it gets the fallback message.
        if (apiResponce?.status == true)
        {
            _userProfile = apiResponce.data;
            _userProfile.Initialize(_cloudApiAccesToken);
            return true;
        }

        _errorMessage = apiResponce?.message ?? "No responce from the server";
        return false;
    }

    public async Task<bool> TryGetExhibitions()
    {
        // Cleared up front, so a failed call leaves the list empty rather than holding stale
        // entries.
        _avaliableExhibitions.Clear();
        string uri = LanrolinApplication.CLOUD_API_LINK + $"exhibitions/?access-token={_cloudApiAccesToken}";
        DemoUserExhibitionsResponce apiResponce = await GetApiRequest<DemoUserExhibitionsResponce>(uri);
        if (apiResponce?.status == true)
        {
            // Counts the outstanding detail requests; the completion callback decrements it
            // whether a request succeeded or not.
            int count = apiResponce.data.Count;

            for (int i = 0; i < apiResponce.data.Count; i++)
            {
                // Started without awaiting so all detail requests run at once; an exhibition whose
                // details fail is left out of the list rather than failing the whole call.
                TryGetExhibitionInfo(apiResponce.data[i], OnExhibitionInfoReceived);
            }

            // Polls once a second until every callback has fired, so with exhibitions present the
            // call takes at least a second. With three exhibitions the loop ends at the first tick
            // after the third callback; with none, count is zero and the loop is skipped.
            while (count > 0)
            {
                await Task.Delay(1000);
            }

            // Orders by ExhibitionType ascending, e.g. types 2, 0, 1 become 0, 1, 2. List.Sort is
            // unstable, so exhibitions of equal type can come out in any order, not necessarily
            // the order their details arrived.
            _avaliableExhibitions.Sort((ex1, ex2) =>
            {
                if (ex1.ExhibitionType == ex2.ExhibitionType)
                    return 0;
                return ex1.ExhibitionType <= ex2.ExhibitionType ? -1 : 1;
            });
            return true;

            // Local function declared after the return; it captures count, which is how the
            // polling loop above sees the decrements.
            void OnExhibitionInfoReceived()
            {
                count--;
            }
        }
        _errorMessage = apiResponce?.message ?? "No responce from the server";
        return false;
    }

    public async Task<(ExhibitionData, string)> TryInviteToExhibitionByCode(string code)
    {
        // The code is URL-escaped so characters such as & or spaces cannot break the query string.
        string uri = LanrolinApplication.CLOUD_API_LINK + $"exhibitiondatabycode/?access-token={_cloudApiAccesToken}" + $"&code={UnityWebRequest.EscapeURL(code)}";
        ExhibitionInfoResponce apiResponce = await GetApiRequest<ExhibitionInfoResponce>(uri);
        // A null response and a successful response without data both map to the not-found
        // message; only a negative status passes the server's message through. Unlike
        // TryGetExhibitionInfo(int), this does not update the profile's holding role.
        if (apiResponce != null)
        {
            if (apiResponce.status == true)
            {
                if (apiResponce.data == null)
                {
                    return (null, "Exhibition was not found");
                }
                return (apiResponce.data, null);
            }
            _errorMessage = apiResponce.message;
            return (null, _errorMessage);
        }
        return (null, "Exhibition was not found");
    }

    public async Task<ExhibitionData> TryGetExhibitionInfo(int id)
    {
        string uri = $"{LanrolinApplication.CLOUD_API_LINK}exhibitiondata/?access-token={_cloudApiAccesToken}&id={id}";
        var apiResponce = await GetApiRequest<ExhibitionInfoResponce>(uri);
        if (apiResponce?.status == true)
        {
            // Copies the exhibition's holding and role fields into the local profile, so
            // LocalUserProfile must be loaded before this is called.
            LocalUserProfile.SetHoldingRole(apiResponce.data.exhibition_holding_id, apiResponce.data.current_user_holding_id, apiResponce.data.current_user_role);
            return apiResponce.data;
        }
        _errorMessage = apiResponce?.message;
        return null;
    }

    /// <summary>
    /// Used by TryGetExhibitions: merges the details into the existing entry, appends it to the
    /// shared list, and calls onCompleted on both the success and the failure path so the counter
    /// there can reach zero.
    /// </summary>
    private async Task<ExhibitionData> TryGetExhibitionInfo(ExhibitionData data, Action onCompleted)
    {
        string uri = $"{LanrolinApplication.CLOUD_API_LINK}exhibitiondata/?access-token={_cloudApiAccesToken}&id={data.Id}";
        var apiResponce = await GetApiRequest<ExhibitionInfoResponce>(uri);
        if (apiResponce != null && apiResponce.status == true)
        {
            data.FillAdditionalData(apiResponce.data);
            _avaliableExhibitions.Add(data);
            onCompleted?.Invoke();
            return data;
        }
        onCompleted?.Invoke();
        _errorMessage = apiResponce?.message;
        return null;
    }

    public async Task<LocationData> TryGetLocationInfo(int locId)
    {
        string uri = $"{LanrolinApplication.CLOUD_API_LINK}locationdata/?access-token={_cloudApiAccesToken}&id={locId}";
        LocationInfoResponce apiResponce = await GetApiRequest<LocationInfoResponce>(uri);
        if (apiResponce?.status == true)
        {
            return apiResponce.data;
        }
        _errorMessage = apiResponce?.message;
        return null;
    }

    /// <summary>
    /// Appends the spot ids to the caller's list without clearing it, so reusing a list across
    /// calls accumulates ids; on failure nothing is added.
    /// </summary>
    public async Task<bool> TryGetSpotsList(int locId, List<int> foundedSpots)
    {
        string uri = $"{LanrolinApplication.CLOUD_API_LINK}locationspots/?access-token={_cloudApiAccesToken}&id={locId}";
        LocationSpotsResponce apiResponce = await GetApiRequest<LocationSpotsResponce>(uri);
        if (apiResponce?.status == true)
        {
            foreach (var item in apiResponce.data)
                foundedSpots.Add(item.id);
            return true;
        }
        _errorMessage = apiResponce?.message;
        return false;
    }

    public async Task<SpotData> TryGetSpotData(int spotId)
    {
        string uri = $"{LanrolinApplication.CLOUD_API_LINK}spotdata/?access-token={_cloudApiAccesToken}&id={spotId}";
        SpotDataResponce apiResponce = await GetApiRequest<SpotDataResponce>(uri);
        if (apiResponce?.status == true)
        {
            return apiResponce.data;
        }
        _errorMessage = apiResponce?.message;
        return null;
    }

    /// <summary>
    /// Same contract as TryGetSpotsList, but appends whole StandData entries instead of ids.
    /// </summary>
    public async Task<bool> TryGetStandsList(int spot, List<StandData> foundedStands)
    {
        string uri = $"{LanrolinApplication.CLOUD_API_LINK}spotstands/?access-token={_cloudApiAccesToken}&id={spot}";
        SpotStandsResponce apiResponce = await GetApiRequest<SpotStandsResponce>(uri);
        if (apiResponce?.status == true)
        {
            foundedStands.AddRange(apiResponce.data);
            return true;
        }
        _errorMessage = apiResponce?.message;
        return false;
    }

    public async Task<StandData> TryGetStandData(int standId)
    {
        string uri = $"{LanrolinApplication.CLOUD_API_LINK}standdata/?access-token={_cloudApiAccesToken}&id={standId}";
        StandDataResponce apiResponce = await GetApiRequest<StandDataResponce>(uri);
        if (apiResponce?.status == true)
        {
            return apiResponce.data;
        }
        _errorMessage = apiResponce?.message;
        return null;
    }

    /// <summary>
    /// Failure returns an empty list and leaves _errorMessage empty, so callers cannot tell an
    /// error from a stand with no galleries; the three methods below follow the same pattern.
    /// </summary>
    public async Task<List<MediaGalery2D>> TryGetMediaGaleries(int standId)
    {
        string uri = $"{LanrolinApplication.CLOUD_API_LINK}standgallerylist/?access-token={_cloudApiAccesToken}&id={standId}";
        MediaGaleryListResponce apiResponce = await GetApiRequest<MediaGaleryListResponce>(uri);
        if (apiResponce?.status == true)
        {
            return apiResponce.data;
        }
        return new List<MediaGalery2D>();
    }

    public async Task<List<MediaObject2D>> TryGetMediaObjects(int galeryId)
    {
        string uri = $"{LanrolinApplication.CLOUD_API_LINK}standgallery/?access-token={_cloudApiAccesToken}&id={galeryId}";
        MediaGaleryDataResponce apiResponce = await GetApiRequest<MediaGaleryDataResponce>(uri);
        if (apiResponce?.status == true)
        {
            return apiResponce.data;
        }
        return new List<MediaObject2D>();
    }

    public async Task<List<MediaGalery3D>> TryGetPodiums(int standId)
    {
        string uri = $"{LanrolinApplication.CLOUD_API_LINK}standpodiumlist/?access-token={_cloudApiAccesToken}&id={standId}";
        PodiumsListResponce apiResponce = await GetApiRequest<PodiumsListResponce>(uri);
        if (apiResponce?.status == true)
        {
            return apiResponce.data;
        }
        return new List<MediaGalery3D>();
    }

    public async Task<List<MediaObject3D>> TryGetPodiumObjects(int podiumId)
    {
        string uri = $"{LanrolinApplication.CLOUD_API_LINK}standpodium/?access-token={_cloudApiAccesToken}&id={podiumId}";
        PodiumDataResponce apiResponce = await GetApiRequest<PodiumDataResponce>(uri);
        if (apiResponce?.status == true)
        {
            return apiResponce.data;
        }
        return new List<MediaObject3D>();
    }

    #region//favorites
    /// <summary>
    /// On failure the previous list is returned unchanged, so callers get the earlier contacts
    /// rather than null.
    /// </summary>
    public async Task<List<FavoriteUser>> UpdateFavoriteUsersList()
    {
        var apiResponce = await GetApiRequest<FavoriteUsersResponce>(LanrolinApplication.CLOUD_API_LINK + $"usercontacts/?access-token={_cloudApiAccesToken}");
        if (apiResponce != null && apiResponce.status == true)
            FavoriteUsers = apiResponce.data;
        return FavoriteUsers;
    }

    /// <summary>
    /// The comment field defaults to an empty string and is sent either way. The answer is only
    /// logged and FavoriteUsers is not refreshed, so call UpdateFavoriteUsersList afterwards to see
    /// the new contact.
    /// </summary>
    public async Task AddUserToFavorite(string id, string label, string comment = "")
    {
        string uri = LanrolinApplication.CLOUD_API_LINK + $"addusercontact/?access-token={_cloudApiAccesToken}";
        WWWForm form = new();
        form.AddField("user_id", id);
        form.AddField("label", label);
        form.AddField("comment", comment);
        await PostApiRequest(uri, form);
    }
    #endregion//favorites
    #region//file upload
    public async Task TryUploadFile(string fileLocalPath, string type, int standId, int slot, string resourceName = "", string resourceDescription = "",
        Action<float> progress = null, Action<string> onCompleted = null)
    {
        string uri = LanrolinApplication.CLOUD_API_LINK + $"pushcontent/?access-token={_cloudApiAccesToken}";

        // The whole file is read into memory synchronously before the upload starts, and a missing
        // path throws here before any request is made.
        var fileBytes = File.ReadAllBytes(fileLocalPath);
        var form = new WWWForm();
        var extension = Path.GetExtension(fileLocalPath);
        // AddBinaryData gets only the extension as the part's file name, e.g. .png for
        // /tmp/photo.png.
        form.AddBinaryData("file", fileBytes, extension);
        form.AddField("type", type);
        form.AddField("stand_id", standId);
        form.AddField("slot", slot);
        form.AddField("name", resourceName);
        form.AddField("description", resourceDescription);
        await PostApiRequest(uri, form, progress, onCompleted);
    }

    /// <summary>
    /// References an existing catalog entry by its id instead of sending file bytes; the other
    /// fields match the file overload, with header sent as the name.
    /// </summary>
    public async Task TryUploadFile(int dBID, string type, int standId, int slot, string header, string resourceDescription, Action<float> progress, System.Action<string> onCompleted)
    {
        string uri = LanrolinApplication.CLOUD_API_LINK + $"pushcontent/?access-token={_cloudApiAccesToken}";
        var form = new WWWForm();
        form.AddField("type", type);
        form.AddField("stand_id", standId);
        form.AddField("slot", slot);
        form.AddField("name", header);
        form.AddField("description", resourceDescription);
        form.AddField("catalog_id", dBID);
        await PostApiRequest(uri, form, progress, onCompleted);
    }
    #endregion
    #region//коллекционирование
    /// <summary>
    /// Fire-and-forget: records the item with uid rabbit, the same uid HasBunny looks for.
    /// </summary>
    public async void PickUpBunny()
    {
        WWWForm form = new();
        form.AddField("uid", "rabbit");
        string uri = LanrolinApplication.CLOUD_API_LINK + $"pickitem/?access-token={_cloudApiAccesToken}";
        await PostApiRequest(uri, form);
    }

    /// <summary>
    /// Returns false both when the inventory lacks the rabbit item and when the request fails, so
    /// the two cases cannot be told apart.
    /// </summary>
    public async Task<bool> HasBunny()
    {
        string uri = LanrolinApplication.CLOUD_API_LINK + $"inventory/?access-token={_cloudApiAccesToken}";
        var apiResponce = await GetApiRequest<InventoryResponce>(uri);
        if (apiResponce?.status == true)
        {
            if (apiResponce.data.Count > 0)
            {

                var rabbit = apiResponce.data.Find(item =>
                {
                    if (item.uid == "rabbit")
                        return true;
                    return false;
                });
                if (rabbit != null)
                {
                    return true;
                }
                return false;
            }
            return false;
        }
        return false;
    }
    #endregion//коллекционирование
    #endregion// вспомогательные методы

    #region// работа с бэкэндом
    /// <summary>
    /// Builds the GET with the pinning handler but does not send it; the caller owns the request
    /// and must send and dispose it.
    /// </summary>
    public UnityWebRequest ConfigureGetRequestHTTPS(string uri)
    {
        var getRequest = UnityWebRequest.Get(uri);
        getRequest.certificateHandler = new AcceptAllCertificatesSignedWithASpecificPublicKey();
        return getRequest;
    }

    /// <summary>
    /// Plain GET with no handler attached, so Unity's default certificate validation applies; the
    /// caller owns and disposes it.
    /// </summary>
    public UnityWebRequest GetRequestHTTP(string uri)
    {
        return UnityWebRequest.Get(uri);
    }

    /// <summary>
    /// Returns null on any parse failure and on an empty body. With a form, the request is a POST
    /// that carries it. The log line drops the query string so the token sent does not appear in
    /// it, and the body of the form request, the sign-in, so the token received does not either.
    /// </summary>
    private async Task<T> GetApiRequest<T>(string uri, WWWForm form = null) where T : class
    {
        // Clearing here means every request wipes the previous error, which is why callers set
        // _errorMessage only after this returns.
        _errorMessage = string.Empty;
        var getRequest = form == null ? UnityWebRequest.Get(uri) : UnityWebRequest.Post(uri, form);//проба через стороннюю библиотеку
        // Each request gets its own handler instance, which UnityWebRequest disposes together with
        // the request by default.
        getRequest.certificateHandler = new AcceptAllCertificatesSignedWithASpecificPublicKey();
        await getRequest.SendWebRequest();
        Debug.Log((form == null ? "GET: " : "POST: ") + uri.Split('?')[0] + $"|{getRequest.responseCode}|" + "\n" + (form == null ? getRequest.downloadHandler.text : string.Empty));
        T responce = null;
        try
        {
            // The HTTP status code is only logged; success is judged by the parsed status field,
            // not by the code.
            responce = JsonConvert.DeserializeObject<T>(getRequest.downloadHandler.text);
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
        // Disposed only after the body has been read, since the download handler goes with the
        // request.
        getRequest.Dispose();
        return responce;
    }

    private async Task<string> PostApiRequest(string uri, WWWForm form, Action<float> progressHandler = null, Action<string> onCompleted = null)
    {
        _errorMessage = string.Empty;
        var postRequest = UnityWebRequest.Post(uri, form);
        postRequest.certificateHandler = new AcceptAllCertificatesSignedWithASpecificPublicKey();
        // Without a progress callback the request is simply awaited.
        if (progressHandler == null)
        {
            await postRequest.SendWebRequest();
        }

        else
        {
            // With a callback, the request is started without awaiting and polled every 15 ms.
            // uploadProgress runs from 0 to 1 and is reported as a percentage, e.g. 0.42 becomes
            // 42. The loop stops as soon as isDone is set, so a final 100 may never be reported.
            postRequest.SendWebRequest();
            while (!postRequest.isDone)
            {
                progressHandler.Invoke((postRequest.uploadProgress) * 100);
                await Task.Delay(15);
            }
        }
        Debug.Log("POST: " + uri.Split('?')[0] + $"\n|{postRequest.responseCode}|" + "\n" + postRequest.downloadHandler.text);
        // onCompleted receives UnityWebRequest.error, which is null on success, so callers should
        // test for null rather than for an empty string.
        onCompleted?.Invoke(postRequest.error);
        // The raw text is read before Dispose and returned unparsed; the chat methods below
        // inspect or parse it themselves.
        var result = postRequest.downloadHandler.text;
        postRequest.Dispose();
        return result;
    }
    #endregion работа с бэкэндом
    /// <summary>
    /// Uses the admin link without the access token, and the parsed result is discarded, so this
    /// only triggers the endpoint.
    /// </summary>
    public async Task ReloadSIP()
    {
        string uri = $"{LanrolinApplication.Settings.AdminLink}testreloadsip";
        await GetApiRequest<object>(uri);
    }

    public async Task AddUserToConferenceRoom(string accountId, int roomId, bool isModerator)
    {
        // The moderator flag is sent lowercase as true or false, unlike UpdateChatGroup, which
        // sends True or False.
        string uri = $"{LanrolinApplication.Settings.AdminLink}testaddaccounttogroup/?account_id={UnityWebRequest.EscapeURL(accountId)}&group_id={roomId}&is_moder={isModerator.ToString().ToLower()}";
        await GetApiRequest<object>(uri);
    }

    /// <summary>
    /// Parsing into object yields Newtonsoft's untyped JSON tree, a JObject for an object body, or
    /// null on failure.
    /// </summary>
    public async Task<object> GetConferenceroomInfo(int roomId)
    {
        string uri = $"{LanrolinApplication.CLOUD_API_LINK}getchatgroup/?access-token={_cloudApiAccesToken}&id={roomId}";
        return await GetApiRequest<object>(uri);
    }

    public async Task SendMessageToRoom(string localAccount, string groupID, string message)
    {
        string uri = LanrolinApplication.CLOUD_API_LINK + $"sendmessagetogroup/?access-token={_cloudApiAccesToken}";
        WWWForm form = new();
        form.AddField("from_login", localAccount);
        form.AddField("to_sip", groupID);
        form.AddField("message", message);
        // Sends up to three times in total, repeating only while the raw answer contains the text
        // Invalid json. For example, two such answers followed by a good one take three sends, and
        // a third such answer also ends the loop because attemptCount reaches 3. The same form is
        // resent each time, and the final result is discarded.
        int attemptCount = 0;
        string postResult;
        do
        {
            postResult = await PostApiRequest(uri, form);
            attemptCount++;
        }
        while (postResult.Contains("Invalid json") && attemptCount < 3);
    }

    public async Task SendMessageToDirrect(string localAccount, string remoteAccount, string message)
    {
        string uri = LanrolinApplication.CLOUD_API_LINK + $"sendmessagetouser/?access-token={_cloudApiAccesToken}";
        WWWForm form = new();
        form.AddField("from_login", localAccount);
        form.AddField("to_login", remoteAccount);
        form.AddField("message", message);
        // Same retry rule as SendMessageToRoom, with at most three sends.
        int attemptCount = 0;
        string postResult;
        do
        {
            postResult = await PostApiRequest(uri, form);
            attemptCount++;
        }
        while (postResult.Contains("Invalid json") && attemptCount < 3);
    }

    /// <summary>
    /// Returns the raw response string typed as object; the limit is sent as text.
    /// </summary>
    public async Task<object> GetRoomMessageHistory(string localAccount, string remoteAccount, int historyLenght)
    {
        string uri = LanrolinApplication.CLOUD_API_LINK + $"getmessagehistory/?access-token={_cloudApiAccesToken}";
        WWWForm form = new();
        form.AddField("account_a", localAccount);
        form.AddField("account_or_group_b", remoteAccount);
        form.AddField("limit", historyLenght.ToString());

        return await PostApiRequest(uri, form);
    }

    public async Task<SipGroupInfo> CreateChatGroup(string display_name)
    {
        string uri = LanrolinApplication.CLOUD_API_LINK + $"createchatgroup/?access-token={_cloudApiAccesToken}";
        WWWForm form = new();
        form.AddField("display_name", display_name);
        // Needs a loaded profile to supply the owner's SIP account id.
        form.AddField("owner_id", LocalUserProfile.sip_account_id);

        string postResult = await PostApiRequest(uri, form);
        // Parsed outside any try block, so malformed JSON throws to the caller, unlike
        // GetApiRequest, which catches parse errors and returns null.
        return JsonConvert.DeserializeObject<SipGroupInfo>(postResult);
    }

    public async Task<object> UpdateChatGroup(int groupId, string display_name, string owner_id, bool disabled)
    {
        string uri = LanrolinApplication.CLOUD_API_LINK + $"updatechatgroup/?access-token={_cloudApiAccesToken}";
        WWWForm form = new();
        form.AddField("display_name", display_name);
        form.AddField("owner_id", owner_id);
        // bool.ToString gives True or False with a capital first letter.
        form.AddField("disabled", disabled.ToString());
        form.AddField("id", groupId);

        return await PostApiRequest(uri, form);
    }
}

/// <summary>
/// The decision rests only on the public key: the certificate's chain, host name and expiry are not
/// examined here.
/// </summary>
internal class AcceptAllCertificatesSignedWithASpecificPublicKey : CertificateHandler
{
    static private string PUB_KEY = "3082010a0282010100c09b71104640326d9e88d31a7bbb977006e2da22966adce5f96d97011415c9e349a238b4634c88cd1c0b3385df8a9e1d019c06d9de6f52480a80aae15553b6008e4d5d33c084b0f2c0ebc8d18a54a3c143c93b5754a27822a90c9d6212b0bce6a27ebd567ea2f98195b9856f81bfb53e1f274818e4ca011d8b3cf2e72e958c3faab73682f724272a451c8df5d977d92cadca6f3ddc20b1b605e987bd1997da51ac8dbc59945f1f67aae98e0cce013b4bbd6db38c62dd75171f197f0b57929f678cb47e2f734700b766b75e44f3ac186ab8583d39a7019bb8aba4aab8a6bd84d7fdc08d2a1dc987e198a8932972297a98984950d0235cabcffbf00264ad1bea890203010001"; //HEX Representation, as retrived from SSLLabs

    protected override bool ValidateCertificate(byte[] certificateData)
    {
        try
        {
            // The raw certificate bytes are parsed, and GetPublicKeyString gives the key as hex,
            // which is compared to the constant ignoring case; bytes that fail to parse land in
            // the catch and reject the connection.
            var certificate = new X509Certificate2(certificateData);
            return PUB_KEY.Equals(certificate.GetPublicKeyString(), StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception)
        {
            return false;
        }
    }
}
