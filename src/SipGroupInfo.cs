
/// <summary>
/// Plain record pairing a sip string with a numeric id.
/// </summary>
public class SipGroupInfo
{
    public string sip;
    public int id;
}
