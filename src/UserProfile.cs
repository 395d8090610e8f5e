/*
 * User profile data with role checks drawn from two schemes: an exhibition access role and a
 * holding-based role compared across holding ids. Initialize sets the communication id and then
 * queries HasBunny from the cloud provider. InitializeRemote attaches a Visitor and a remote id.
 * SerializeForOtherVisitors produces a compressed JSON copy without the SIP password.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class UserProfile
{

    public string user_id;
    public string first_name;
    public string surname;
    public string last_name;
    public string phone;

    public string organization;
    public string job_post;
    public string country;
    public string city;
    public string photo_url;
    public string about;
    public string avatar_data;
    
    public string email;
    public string web;
    public string discord;
    public string twitter;
    public string facebook;
    public string instagram;
    public string youtube;
    public string linkedin;
    public string telegram;
    public string vkontakte;

    public int currentExhibitionAccessRole;

    /// <summary>
    /// A plain cast of the stored int, so a number with no matching enum member passes through
    /// unchanged.
    /// </summary>
    public ExhibitionAccessRole AccessRole => (ExhibitionAccessRole) currentExhibitionAccessRole;

    public bool isVR;

    public string CommunicationId;

    public DemocenterExhibitionAccessRole DemocenterAccessRole => (DemocenterExhibitionAccessRole)current_user_role;

    public string sip_username;
    public string sip_password;
    public string sip_account_id;

    public int exhibition_holding_id;
    public int current_user_holding_id;
    public int current_user_role;

    public bool HasBunny { get; set; }

    public bool UserFromHolding
    {
        get
        {
            // Both ids being zero means no holding, so that case is false even though the ids
            // match; user 7 with exhibition 7 gives true, while user 0 with exhibition 7 gives
            // false.
            if(current_user_holding_id == 0 && exhibition_holding_id == 0)
                return false;
            
            return current_user_holding_id == exhibition_holding_id;
        }
    }

    public bool HasAdminRole
    {
        get
        {
            if(current_user_holding_id == 0 && exhibition_holding_id == 0)
                return false;
            // The >= test relies on the enum's numeric order: any role numbered at or above
            // HoldingAdmin counts.
            return current_user_holding_id == exhibition_holding_id && DemocenterAccessRole >= DemocenterExhibitionAccessRole.HoldingAdmin;
        }
    }

    /// <summary>
    /// True for exhibition Admin, Speaker or GrandMaster, for Root regardless of holding, or for a
    /// holding member whose role is Speaker or at least HoldingAdmin.
    /// </summary>
    public bool HasSpeakerRole => AccessRole == ExhibitionAccessRole.Admin ||
                                  AccessRole == ExhibitionAccessRole.Speaker ||
                                  AccessRole == ExhibitionAccessRole.GrandMaster   ||
                                  (UserFromHolding && DemocenterAccessRole == DemocenterExhibitionAccessRole.Speaker) ||
                                  (UserFromHolding && DemocenterAccessRole >= DemocenterExhibitionAccessRole.HoldingAdmin) ||
                                  DemocenterAccessRole == DemocenterExhibitionAccessRole.Root;

    public bool IsExhibitionAdmin => AccessRole == ExhibitionAccessRole.Admin
                                     || AccessRole == ExhibitionAccessRole.GrandMaster 
                                     || (UserFromHolding && DemocenterAccessRole >= DemocenterExhibitionAccessRole.HoldingAdmin)
                                     || DemocenterAccessRole == DemocenterExhibitionAccessRole.Root;

    public string DisplayName => first_name + " " + last_name;
    public Visitor Visitor { get; private set; }
    public int RemoteId { get; private set; }
    public async void Initialize(string localUserUniqKey)
    {
        
        // This is set before the first await, so it is ready as soon as Initialize returns;
        // HasBunny keeps its earlier value until the cloud call completes.
        CommunicationId = sip_username;
        HasBunny = await Singleton<LanrolinApplication>.Instance.CloudProvider.HasBunny();
    }

    public void InitializeRemote(Visitor visitor, int remoteID)
    {
        this.Visitor = visitor;
        this.RemoteId = remoteID;
    }

    public string SerializeForOtherVisitors()
    {
        // sip_password is removed from the JSON before compression, so it is not part of the
        // returned string; sip_username and sip_account_id remain.
        var profileJson = JObject.FromObject(this);
        profileJson.Remove(nameof(sip_password));
        return StringCompressor.CompressString(profileJson.ToString(Formatting.None));
    }

    public void SetHoldingRole(int exhibition_holding_id, int current_user_holding_id, int current_user_role)
    {
        // The parameters shadow the fields, hence the this. qualifiers.
        this.exhibition_holding_id = exhibition_holding_id;
        this.current_user_holding_id = current_user_holding_id;
        this.current_user_role = current_user_role;
        Debug.Log($"DEMOCENTER. ExhibitionHoldingID = {exhibition_holding_id}, UserHoldinID = {current_user_holding_id}, UserRole = {current_user_role}");
    }
}
