/// <summary>
/// A stand with its voice room: the SIP room number and the conference group id.
/// </summary>
public class StandData
{
    public int id;
    public string Sip_number;
    public int Sip_groupId;
    public bool current_user_stand_admin;
}
