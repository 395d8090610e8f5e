/// <summary>
/// Call events from the conference server; None (the default) is an unknown action.
/// </summary>
public enum SipEventType
{
    None,
    ConferenceCreate,
    ConferenceDestroy,
    AddMember,
    DelMember,
    KickMember,
    MuteMember,
    UnmuteMember,
    StartTalking,
    StopTalking
}
