using System;
using System.IO;
using System.Threading.Tasks;
using Lanrolin.Network;
using UnityEngine;

/// <summary>
/// The connection to the multiplayer server, which gives this client a network id and passes each
/// message to the other clients. What arrives goes to ExhibitionBehaviour.ReceiveNetworkMessage, and
/// a client that leaves to ExhibitionBehaviour.RemoveRemoteVisitor.
/// </summary>
public class Multiplayer
{
    // The server's frames: a length (int), then the kind, the network id it is about (int) and, for a
    // message, the message; the first frame (kind 0) gives this client's id. This client's frames are
    // a length and the message.
    private const byte FRAME_MESSAGE = 1;
    private const byte FRAME_JOINED = 2;
    private const byte FRAME_LEFT = 3;

    private System.Net.Sockets.TcpClient _client;
    private Stream _stream;

    public bool IsConnected { get; private set; }
    public int LocalId { get; private set; }

    /// <summary>
    /// Returns once the server has given this client its network id; what arrives next is handled
    /// on the player loop until the connection ends.
    /// </summary>
    public async Task Connect(string host, int port)
    {
        _client = new System.Net.Sockets.TcpClient { NoDelay = true };
        await _client.ConnectAsync(host, port);
        _stream = _client.GetStream();
        LocalId = BitConverter.ToInt32(await ReadFrame(), 1);
        IsConnected = true;
        Debug.Log($"Multiplayer: connected to {host}:{port}, network id {LocalId}");
        Receive();
    }

    public void Disconnect()
    {
        IsConnected = false;
        _client?.Dispose();
    }

    /// <summary>
    /// Goes to every other client; nothing is sent while not connected.
    /// </summary>
    public void SendNetworkMessage(byte[] data)
    {
        if (!IsConnected)
        {
            return;
        }

        var frame = new byte[4 + data.Length];
        BitConverter.GetBytes(data.Length).CopyTo(frame, 0);
        data.CopyTo(frame, 4);
        try
        {
            _stream.Write(frame, 0, frame.Length);
        }
        catch (IOException e)
        {
            Debug.LogWarning("Multiplayer: sending failed: " + e.Message);
        }
    }

    /// <summary>
    /// The uploader's own stand reloads its content as the others' do.
    /// </summary>
    public void SendStandContentListUpdate(int standId)
    {
        var stream = new NetworkStream();
        stream.SendNextInt((int)Protocols.MessageTypes.STAND_CONTENT_LIST_UPDATE);
        stream.SendNextInt(standId);
        byte[] data = stream.ToArray();
        stream.Dispose();
        SendNetworkMessage(data);
        Singleton<ExhibitionBehaviour>.Instance.ReceiveNetworkMessage(LocalId, data);
    }

    public void SendSeatStatus(int seatId, bool occupied)
    {
        var stream = new NetworkStream();
        stream.SendNextInt((int)Protocols.MessageTypes.SEAT_STATUS);
        stream.SendNextInt(seatId);
        stream.SendNextBool(occupied);
        SendNetworkMessage(stream.ToArray());
        stream.Dispose();
    }

    private async void Receive()
    {
        try
        {
            while (true)
            {
                byte[] frame = await ReadFrame();
                try
                {
                    Handle(frame);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
        catch (Exception e) when (e is IOException || e is ObjectDisposedException)
        {
            if (IsConnected)
            {
                IsConnected = false;
                Debug.LogWarning("Multiplayer: the connection to the server is lost");
            }
        }
    }

    private void Handle(byte[] frame)
    {
        int networkId = BitConverter.ToInt32(frame, 1);
        switch (frame[0])
        {
            case FRAME_MESSAGE:
                var data = new byte[frame.Length - 5];
                Array.Copy(frame, 5, data, 0, data.Length);
                Singleton<ExhibitionBehaviour>.Instance.ReceiveNetworkMessage(networkId, data);
                break;
            case FRAME_JOINED:
                Debug.Log($"Multiplayer: visitor {networkId} connected");
                break;
            case FRAME_LEFT:
                Debug.Log($"Multiplayer: visitor {networkId} left");
                Singleton<ExhibitionBehaviour>.Instance.RemoveRemoteVisitor(networkId);
                break;
        }
    }

    private async Task<byte[]> ReadFrame()
    {
        var length = new byte[4];
        await _stream.ReadExactlyAsync(length, 0, 4);
        var frame = new byte[BitConverter.ToInt32(length, 0)];
        await _stream.ReadExactlyAsync(frame, 0, frame.Length);
        return frame;
    }
}
