/*
 * Implements the channel session interface over a named SIP conference room. Connection, transmit
 * and transcription state are reported as fixed values, and text goes to the room through the
 * application's cloud provider. Participants live in a local dictionary keyed by the part of a SIP
 * id before '@'. Add and remove calls update that dictionary and raise the interface events, with
 * removal events fired while the participant is still present and alive. Talking events go to the
 * matching visitor's speak sign, and incoming messages are relabeled with a visitor's display name
 * where one is known.
 */
using System;
using System.Collections.Generic;
using Lanrolin.SIP;

namespace Lanrolin
{
    public class VivoxChannelSessionWrap : ILanrolinChannelSession
    {
        public VivoxChannelSessionWrap(string roomName, SIPController sipController)
        {
            _conferenceRoomName = roomName;
            _sipController = sipController;
        }

        public string SessionHandle
        {
            get { return ""; }
        }

        public CalmelinConnectionState AudioState
        {
            get { return CalmelinConnectionState.Connected; }
        }

        public CalmelinConnectionState TextState
        {
            get { return CalmelinConnectionState.Connected; }
        }

        public CalmelinConnectionState ChannelState
        {
            get { return CalmelinConnectionState.Connected; }
        }

        /// <summary>
        /// IsTransmitting and IsSessionBeingTranscribed are constant true for every session of this
        /// type.
        /// </summary>
        public bool IsTransmitting
        {
            get { return true; }
        }

        public bool IsSessionBeingTranscribed
        {
            get { return true; }
        }

        public event Action<LanrolinChannelParticipant> OnAfterParticipantAdded;
        public event Action<LanrolinChannelParticipant> OnBeforeParticipantRemoved;
        public event Action<LanrolinChannelParticipant, string> OnParticipantValueUpdated;
        public event Action<string, string> OnAfterMessageReceived;

        public IReadOnlyDictionary<string, LanrolinChannelParticipant> Participants
        {
            get { return _participants; }
        }

        public string ChannelName => _conferenceRoomName;
        public CalmelinChannelType ChannelType => CalmelinChannelType.NonPositional;

        private string _conferenceRoomName;
        private SIPController _sipController;

        private Dictionary<string, LanrolinChannelParticipant> _participants =
            new Dictionary<string, LanrolinChannelParticipant>();

        /// <summary>
        /// The callback is never invoked here. The returned IAsyncResult is whatever
        /// SendMessageToRoom returns for the local SIP account and this room, and EndSendText does
        /// nothing with it.
        /// </summary>
        public IAsyncResult BeginSendText(string message, AsyncCallback callback)
        {
            return Singleton<LanrolinApplication>.Instance.CloudProvider
                .SendMessageToRoom(_sipController.LocalSipAccount, _conferenceRoomName, message);
        }

        public void EndSendText(IAsyncResult result)
        {
        }

        public void AddParticipant(string id)
        {
            // Strips the domain so that, for example, "42@host" and "42" map to the same key "42".
            // A repeat of a known key returns without raising an event.
            if (id.Contains('@'))
            {
                id = id.Substring(0, id.IndexOf('@'));
            }

            UnityEngine.Debug.Log("ADD PARTICIPANT: " + id);
            if (_participants.ContainsKey(id))
                return;
            // The bare id fills the id, name, key and display-name arguments. Only AccountURI gets
            // the controller's SipDomain appended.
            var participant = new LanrolinChannelParticipant(id, id + "@" + _sipController.SipDomain, id, id, id,
                _conferenceRoomName,
                false, false, false);
            _participants.Add(id, participant);
            Participants_AfterKeyAdded(participant);
        }

        public void AddParticipant(int remoteNeteorkId)
        {
            var visitor = Singleton<ExhibitionBehaviour>.Instance.GetVisitorByNetworkId(remoteNeteorkId);
            if (visitor == null)
            {
                UnityEngine.Debug.LogError(string.Format("Can not find visitor with remoteId: {0}", remoteNeteorkId));
                return;
            }

            // The visitor's sip_username then goes through the same domain stripping and duplicate
            // check as the string overload.
            var id = visitor.Profile.sip_username;

            if (id.Contains('@'))
            {
                id = id.Substring(0, id.IndexOf('@'));
            }

            UnityEngine.Debug.Log("ADD PARTICIPANT: " + id);
            if (_participants.ContainsKey(id))
                return;
            var participant = new LanrolinChannelParticipant(id, id + "@" + _sipController.SipDomain, id, id, id,
                _conferenceRoomName,
                false, false, false);
            _participants.Add(id, participant);
            Participants_AfterKeyAdded(participant);
        }

        public void RemoveParticipant(string id)
        {
            // Keys are stored without the domain part, as AddParticipant stores them.
            if (id.Contains('@'))
            {
                id = id.Substring(0, id.IndexOf('@'));
            }

            // Order matters: handlers receive the participant while it is still in the dictionary
            // and IsAlive is still true. Only after that is it marked removed and dropped from the
            // dictionary.
            if (_participants.TryGetValue(id, out var participant))
            {
                Participants_BeforeKeyRemoved(participant);
                participant.MarkRemoved();
                _participants.Remove(id);
            }
        }

        public void RemoveAllParticipants()
        {
            // Handlers invoked inside this loop must not add or remove participants, since
            // changing the dictionary during enumeration throws InvalidOperationException.
            foreach (var participant in _participants.Values)
            {
                Participants_BeforeKeyRemoved(participant);
                participant.MarkRemoved();
            }

            _participants.Clear();
        }

        public void ChangeParticipantProperty(LanrolinChannelParticipant participant, SipEventType action)
        {
            // Only StartTalking and StopTalking have an effect, and a participant with no
            // resolvable visitor is skipped. No OnParticipantValueUpdated event is raised here.
            switch (action)
            {
                case SipEventType.StartTalking:
                    participant.Visitor?.SetActiveSpeakSign(true);
                    break;
                case SipEventType.StopTalking:
                    participant.Visitor?.SetActiveSpeakSign(false);
                    break;
            }
        }

        public void ReceiveMessage(string sender, string message)
        {
            // The sender is matched as given, without removing a domain part, so only a bare key
            // gets the visitor's display name. Otherwise the raw sender string is passed on.
            if (_participants.ContainsKey(sender) && _participants[sender].Visitor != null)
            {
                MessageLog_AfterItemAdded(_participants[sender].Visitor.Profile.DisplayName, message);
            }
            else
            {
                MessageLog_AfterItemAdded(sender, message);
            }
        }

        private void Participants_BeforeKeyRemoved(LanrolinChannelParticipant participant)
        {
            OnBeforeParticipantRemoved?.Invoke(participant);
        }

        private void Participants_AfterKeyAdded(LanrolinChannelParticipant participant)
        {
            OnAfterParticipantAdded?.Invoke(participant);
        }

        private void Participants_AfterValueUpdated(LanrolinChannelParticipant sender, string propertyName)
        {
            OnParticipantValueUpdated?.Invoke(sender, propertyName);
        }

        private void MessageLog_AfterItemAdded(string displayName, string message)
        {
            OnAfterMessageReceived?.Invoke(displayName, message);
        }
    }
}
