/// <summary>
/// An exhibition as the cloud API describes it. The exhibitions list gives only the ids; the
/// details of each come from exhibitiondata and are copied in by FillAdditionalData.
/// </summary>
public class ExhibitionData
{
    public int Id;
    public int ExhibitionType;
    public int exhibition_holding_id;
    public int current_user_holding_id;
    public int current_user_role;
    public int Sip_groupId;
    public string Sip_number;
    public LocationData[] Locations;

    public void FillAdditionalData(ExhibitionData data)
    {
        ExhibitionType = data.ExhibitionType;
        exhibition_holding_id = data.exhibition_holding_id;
        current_user_holding_id = data.current_user_holding_id;
        current_user_role = data.current_user_role;
        Sip_groupId = data.Sip_groupId;
        Sip_number = data.Sip_number;
        Locations = data.Locations;
    }
}
