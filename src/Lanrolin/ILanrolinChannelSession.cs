/*
 * Declares the contract for one voice and text channel session: read-only connection and transmit
 * state, a keyed table of participants with events raised around adding, removing and updating
 * them, text sending in Begin/End pairs, and delivery of incoming messages. Callers change
 * participants through the Add and Remove methods and learn of each change through the events.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanrolin
{
    public interface ILanrolinChannelSession
    {
        string SessionHandle { get; }
        CalmelinConnectionState AudioState { get; }
        CalmelinConnectionState TextState { get; }
        CalmelinConnectionState ChannelState { get; }
        /// <summary>
        /// Default member: copies the current Participants keys into a new array on each call, so
        /// later adds or removes do not change an array already returned.
        /// </summary>
        string[] ParticipantsListKeys => Participants.Keys.ToArray();
        IReadOnlyDictionary<string, LanrolinChannelParticipant> Participants { get; }
        bool IsTransmitting { get; }
        event Action<LanrolinChannelParticipant> OnAfterParticipantAdded;
        event Action<LanrolinChannelParticipant> OnBeforeParticipantRemoved;
        event Action<LanrolinChannelParticipant, string> OnParticipantValueUpdated;
        event Action<string, string> OnAfterMessageReceived;
        bool IsSessionBeingTranscribed { get; }
        IAsyncResult BeginSendText(string message, AsyncCallback callback);
        void EndSendText(IAsyncResult result);
        void AddParticipant(string id);
        void AddParticipant(int remoteId);
        void RemoveParticipant(string id);
        void RemoveAllParticipants();
        void ChangeParticipantProperty(LanrolinChannelParticipant participant, SipEventType action);
        void ReceiveMessage(string sender, string message);
        string ChannelName { get; }
        CalmelinChannelType ChannelType { get; }
    }
}
