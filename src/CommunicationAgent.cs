/*
 * Wraps one channel participant account for a communication provider, using the account name as
 * its id and recording once, at initialization, whether it belongs to the local user.
 */
using UnityEngine;



using Lanrolin;
using Lanrolin.Network;

public class CommunicationAgent
{
    private ICommunicationProvider _provider;

    private LanrolinChannelParticipant m_Account;

    public bool IsLocal { get; private set; }

    public string CommunicationId => m_Account.AccountName;

    public void Initialize(ICommunicationProvider provider, LanrolinChannelParticipant participantAccount)
    {
        m_Account = participantAccount;
        _provider = provider;
        IsLocal = participantAccount.AccountName == LanrolinApplication.Instance.CloudProvider.LocalUserProfile.CommunicationId;
    }
}
