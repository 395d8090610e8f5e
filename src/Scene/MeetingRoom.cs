using UnityEngine;
using LanrolinSDK;

/// <summary>
/// A meeting room inside a zone: entering its trigger joins its own voice room, leaving it rejoins
/// the parent zone's room, heard from afar.
/// </summary>
public class MeetingRoom : PlayerOnTriggerExecutableBehaviour, IVoiceSubzone
{
    [SerializeField] private Zone _parentZone;
    [SerializeField] private string _voiceRoomNumber;
    [SerializeField] private int _voiceRoomId;

    public Zone ParentZone => _parentZone;

    public override void OnTriggerEnterExecute()
    {
        Singleton<ExhibitionBehaviour>.Instance.CommunicationProvider.JoinToChannel((_voiceRoomNumber, _voiceRoomId));
    }

    public override void OnTriggerExitExecute()
    {
        Singleton<ExhibitionBehaviour>.Instance.CommunicationProvider.JoinToChannel(_parentZone.VoiceZoneConnectInfo, false, null, ZoneSoundType.FarField);
    }
}
