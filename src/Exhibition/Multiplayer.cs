using System;
using System.Threading.Tasks;

/// <summary>
/// The connection to the multiplayer server, which gives this client a network id and passes each
/// message to the other clients. What arrives goes to ExhibitionBehaviour.ReceiveNetworkMessage, and
/// a client that leaves to ExhibitionBehaviour.RemoveRemoteVisitor.
/// </summary>
public class Multiplayer
{
    public bool IsConnected { get; private set; }
    public int LocalId { get; private set; }

    public Task Connect(string host, int port)
    {
        throw new NotImplementedException();
    }

    public void Disconnect()
    {
        throw new NotImplementedException();
    }

    public void SendNetworkMessage(byte[] data)
    {
        throw new NotImplementedException();
    }

    public void SendStandContentListUpdate(int standId)
    {
        throw new NotImplementedException();
    }

    public void SendSeatStatus(int seatId, bool occupied)
    {
        throw new NotImplementedException();
    }
}
