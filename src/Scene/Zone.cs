using System;
using System.Collections.Generic;
using UnityEngine;
using Lanrolin.Network;

/// <summary>
/// A stand's area: its trigger collider marks where the local visitor hears the stand's voice room,
/// and the network content placed in it shares its state with the other visitors through it.
/// </summary>
public class Zone : MonoBehaviour
{
    /// <summary>
    /// The stand's id, which the zone shares.
    /// </summary>
    [SerializeField] private int _id;
    [SerializeField] private string _name;
    /// <summary>
    /// Shown while the local visitor is inside.
    /// </summary>
    [SerializeField] private GameObject _localVisitorInsideView;

    private StandData _stand;
    private readonly Dictionary<int, NetworkContent> _contents = new Dictionary<int, NetworkContent>();

    public int Id => _id;
    public string Name => _name;

    /// <summary>
    /// The stand's voice room: the SIP room number to call and the room id.
    /// </summary>
    public (string, int) VoiceZoneConnectInfo => (_stand.Sip_number, _stand.Sip_groupId);

    private void Start()
    {
        Singleton<ExhibitionBehaviour>.Instance.RegisterZone(this);
    }

    public void Initialize(StandData stand)
    {
        _stand = stand;
    }

    public void RegisterNetworkContent(NetworkContent content)
    {
        _contents[content.ID] = content;
    }

    public void SynchronizeContentState(NetworkContent content)
    {
        SendFromContent(Protocols.MessageTypes.CONTENT_STATE, content, content.Serialize());
    }

    public void SendMessageFromContent(NetworkContent content, List<byte> data)
    {
        SendFromContent(Protocols.MessageTypes.CONTENT_MESSAGE, content, data);
    }

    public void LocalVisitorColliderExecuteEvent(bool entered)
    {
        _localVisitorInsideView.SetActive(entered);
    }

    /// <summary>
    /// A content state goes to the content's Deserialize, its other messages to UpdateView, both
    /// with the offset of the content's own bytes.
    /// </summary>
    public void ReceiveContentMessage(Protocols.MessageTypes type, byte[] data)
    {
        int contentId = BitConverter.ToInt32(data, 8);
        if (_contents.TryGetValue(contentId, out NetworkContent content))
        {
            if (type == Protocols.MessageTypes.CONTENT_STATE)
            {
                content.Deserialize(new ArraySegment<byte>(data), 12);
            }
            else
            {
                content.UpdateView(new ArraySegment<byte>(data), 12);
            }
        }
    }

    private void SendFromContent(Protocols.MessageTypes type, NetworkContent content, IEnumerable<byte> payload)
    {
        var stream = new NetworkStream();
        stream.SendNextInt((int)type);
        stream.SendNextInt(_id);
        stream.SendNextInt(content.ID);
        var message = new List<byte>(stream.ToArray());
        message.AddRange(payload);
        stream.Dispose();
        Singleton<ExhibitionBehaviour>.Instance.Multiplayer.SendNetworkMessage(message.ToArray());
    }
}
