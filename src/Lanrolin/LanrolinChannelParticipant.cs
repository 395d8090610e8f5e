/*
 * Holds one channel member's identity and flags, all fixed at construction except IsAlive, which
 * MarkRemoved clears. It also links the member to an exhibition visitor by matching ParticipantId
 * against communication ids. The visitor is looked up on first access and cached, and
 * AccountDisplayName builds on that lookup, falling back to the raw id when no visitor is found.
 */
using System;

namespace Lanrolin
{
    public class LanrolinChannelParticipant
    {
        public string ParticipantId { get; private set; }
        public string AccountURI { get; private set; }
        public string AccountName { get; private set; }
        public string Key { get; private set; }
        /// <summary>
        /// Starts true and only MarkRemoved sets it false, so code that still holds a participant
        /// after its removal can tell the object is stale.
        /// </summary>
        public bool IsAlive { get; private set; } = true;
        private Visitor _visitor;

        public string AccountDisplayName
        {
            get
            {
                if (Visitor != null)
                {
                    return Visitor.Profile.DisplayName;
                }

                return ParticipantId;
            }
        }

        public string ParentChannelName { get; private set; }
        public bool LocalMute { get; private set; }
        public bool IsMutedForAll { get; private set; }
        public bool SpeechDetected { get; private set; }

        public Visitor Visitor
        {
            get
            {
                // A found visitor is cached, but a failed lookup leaves the field null, so each
                // later access searches again and logs the error again.
                if (_visitor != null)
                {
                    return _visitor;
                }

                if (Singleton<ExhibitionBehaviour>.Instance.LocalVisitor.Profile.CommunicationId == ParticipantId)
                {
                    _visitor = Singleton<ExhibitionBehaviour>.Instance.LocalVisitor;
                }
                else
                {
                    _visitor = Singleton<ExhibitionBehaviour>.Instance.GetVisitorByCommunicationId(ParticipantId);

                    if (_visitor == null)
                        UnityEngine.Debug.LogError("Not found Visitor fot communication id " + ParticipantId + " \n " +
                                                   Environment.StackTrace);
                }

                return _visitor;
            }
        }

        public LanrolinChannelParticipant(string participantId, string accountURI, string accountName, string key,
            string displayName, string parentChannelName, bool localMute, bool isMutedForAll, bool speechDetected)
        {
            ParticipantId = participantId;
            AccountURI = accountURI;
            AccountName = accountName;
            Key = key;
            ParentChannelName = parentChannelName;
            LocalMute = localMute;
            IsMutedForAll = isMutedForAll;
            SpeechDetected = speechDetected;
        }

        /// <summary>
        /// The copy takes only the stored fields: IsAlive starts true again and the visitor is
        /// looked up afresh on first access, whatever the state of the source.
        /// </summary>
        public LanrolinChannelParticipant(LanrolinChannelParticipant toCopy)
        {
            ParticipantId = toCopy.ParticipantId;
            AccountURI = toCopy.AccountURI;
            AccountName = toCopy.AccountName;
            Key = toCopy.Key;
            ParentChannelName = toCopy.ParentChannelName;
            LocalMute = toCopy.LocalMute;
            IsMutedForAll = toCopy.IsMutedForAll;
            SpeechDetected = toCopy.SpeechDetected;
        }

        public void MarkRemoved()
        {
            IsAlive = false;
        }
    }
}
