/*
 * Declares what a voice and text communication backend must offer: joining the world exhibition
 * channel and zone channels, direct message channels, audio device selection, mute state, and
 * events that report each change. Initialize takes a user id and display name and reports success
 * as a bool, EnterExhibition, JoinToChannel and LeaveExhibition run asynchronously, and Process
 * receives a frame delta time for per-frame work.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


using TriLibCore;

using Lanrolin;
using Lanrolin.Network;

public interface ICommunicationProvider
{
    /// <summary>
    /// These names are declared on the interface itself, so they can be read as
    /// ICommunicationProvider.DefaultInputDeviceName without an implementation instance.
    /// </summary>
    public static readonly string DefaultInputDeviceName = "System Default Input";
    public static readonly string DefaultOutputDeviceName = "System Default Output";

    CalmelinConnectionState CurrentState { get; }
    string LocalIdName { get; }
    /// <summary>
    /// Direct message channels are keyed by string; ActivateDirrectChannel returns the
    /// DirectMessageChannel for a given remote participant.
    /// </summary>
    Dictionary<string, DirectMessageChannel> DirrectChannels { get; }
    ChannelConfig CurrentProcessedChannelConfig { get; }

    ILanrolinAudioDevices AvaliableInputAudioDevices { get; }             
    ILanrolinAudioDevices AvaliableOutputAudioDevices { get; }            

    ILanrolinChannelSession WorldExhibitionChannel { get; }
    ILanrolinChannelSession CurrentConcreteZoneChannel { get; }

    #region Events

    event Action<ILanrolinChannelSession> ConnectedToWorldEvent;
    event Action<ILanrolinChannelSession> ConnectedToConcreteZoneEvent;
    event Action<string, bool> ConnectionToTextOnlyChannelStateChangedEvent;
    event Action<ILanrolinChannelSession> LeaveConcreteZoneEvent;

    event Action<ILanrolinChannelSession> AudioChannelChangedEvent;

    event Action<LanrolinChannelParticipant, string> DirrectMessageReceiveEvent;                
    event Action<DirectMessageChannel> DirrectChannelActivated;                                 

    event Action<bool> LocalMicrophoneMuteStatusChanged;
    /// <summary>
    /// Reported separately from the mute status event; SetLocalMute takes an optional setBlock flag
    /// that defaults to false.
    /// </summary>
    event Action<bool> LocalMicrophoneMuteChangesBlocked;
    event Action<bool> OtherSpeakerMuteStatusChanged;

    #endregion Events

    void LeaveConcreteZoneChannel();                                                            
    void LeaveTextOnlyChannel(string channelIdToLeave);
    DirectMessageChannel ActivateDirrectChannel(LanrolinChannelParticipant remoteUser);         
    void SetLocalMute(bool value, bool setBlock = false);               
    void SetOtherMute(bool value);                                      

    void SendMessageToWorldChannel(string message);                                             
    /// <summary>
    /// Devices are selected by name string; DefaultInputDeviceName and DefaultOutputDeviceName give
    /// the names used for the system defaults.
    /// </summary>
    void SetAudioInputDevice(string deviceName);                                                
    void SetAudioOutputDevice(string deviceName);

    void SetLocalMuteChannelParticipant(LanrolinChannelParticipant participant, bool value);
    ILanrolinChannelSession GetTextChannelByName(string name);


    /// <summary>
    /// The bool result comes back through a Task, so callers must await it to learn whether
    /// initialization succeeded.
    /// </summary>
    Task<bool> Initialize(string userId, string displayName);                                   
    Task Uninitialize();
    Task<bool> EnterExhibition(Exhibition exhibition);                                          
    /// <summary>
    /// The channel is given as a name and id pair; by default it is unmuted, has no paired
    /// text-only channels and uses positional sound.
    /// </summary>
    Task JoinToChannel((string channelName, int channelId) potentialChannel, bool isChannelMutedByDefault = false, string[] pairedTextOnlyChannels = null, LanrolinSDK.ZoneSoundType soundType = LanrolinSDK.ZoneSoundType.Positional);
    Task LeaveExhibition();

    void Process(float deltaTime);                                                              

    void OnApplicationQuit();
    void SendDirectMessage(string remoteSipAccountName, string message);
}
