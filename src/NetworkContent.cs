/*
 * Base class for scene objects whose state is shared through their zone: subclasses turn their
 * state into bytes and back, and state syncs and messages are sent through the parent zone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// network object
/// </summary>
public abstract class NetworkContent : MonoBehaviour
{
    [SerializeField]
    private int _contentLayer;
    [SerializeField]
    private int _id;

    [SerializeField]
    protected Zone _parentZone;

    [SerializeField]
    protected bool _enableNetworkSynchronization;

    public int Layer => _contentLayer;
    public int ID => _id;
    public bool EnableNetworkSynchronization => _enableNetworkSynchronization;

    public Zone ParentZone => _parentZone;

    /// <summary>
    /// The id and zone are assigned before registering, so the zone already sees the new values
    /// when RegisterNetworkContent runs.
    /// </summary>
    public void Initialize(Zone zone, int id)
    {
        _id = id;
        _parentZone = zone;
        _parentZone.RegisterNetworkContent(this);
    }

    /// <summary>
    /// With no parent zone, both helpers do nothing instead of throwing.
    /// </summary>
    protected void SynchronizeState() => _parentZone?.SynchronizeContentState(this);
    protected void SendContentMessage(List<byte> data) => _parentZone?.SendMessageFromContent(this, data);

    public abstract byte[] Serialize();
    public abstract void Deserialize(ArraySegment<byte> data, int offset);
    public virtual void UpdateView(ArraySegment<byte> data, int offset) { }
}
