/*
 * Typed response envelopes for the cloud API: each subclass fixes the generic payload type, so a
 * JSON body can be deserialized straight into the matching class.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Shared envelope of a status flag, the payload in data and a message text; data starts as
/// default(T), which is null for reference payloads such as the lists and the dictionary used here.
/// </summary>
public abstract class LanrolinCloudApiResponse<T>
{
    public bool status;
    public T data = default(T);
    public string message;
}

/// <summary>
/// The payload is a string-to-string dictionary whose keys are not fixed by this class.
/// </summary>
public class AuthorizationResponce : LanrolinCloudApiResponse<Dictionary<string, string>>
{
}

public class ProfileResponce : LanrolinCloudApiResponse<UserProfile>
{
}

public class UserExhibitionsResponce: LanrolinCloudApiResponse<List<string>>
{
}

public class DemoUserExhibitionsResponce: LanrolinCloudApiResponse<List<ExhibitionData>>
{
}

public class ExhibitionInfoResponce: LanrolinCloudApiResponse<ExhibitionData>
{
}

public class LocationInfoResponce: LanrolinCloudApiResponse<LocationData>
{
}

public class LocationSpotsResponce: LanrolinCloudApiResponse<List<SpotId>>
{
}

public class SpotDataResponce : LanrolinCloudApiResponse<SpotData>
{
}

public class SpotStandsResponce : LanrolinCloudApiResponse<List<StandData>>
{
}

public class StandDataResponce : LanrolinCloudApiResponse<StandData>
{
}

public class MediaGaleryListResponce : LanrolinCloudApiResponse<List<MediaGalery2D>>
{
}

public class PodiumsListResponce : LanrolinCloudApiResponse<List<MediaGalery3D>>
{
}

public class MediaGaleryDataResponce : LanrolinCloudApiResponse<List<MediaObject2D>>
{
}

public class PodiumDataResponce : LanrolinCloudApiResponse<List<MediaObject3D>>
{
}

public class InventoryResponce: LanrolinCloudApiResponse<List<InventoryItem>>
{
}

//Conferencing 
public class FavoriteUsersResponce : LanrolinCloudApiResponse<List<FavoriteUser>>
{
}
