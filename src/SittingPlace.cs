/*
 * A seat that registers itself with the exhibition on Start, shows its tooltip while looked at,
 * and on click seats either the local visitor or a pending remote visitor.
 */
using UnityEngine;

public class SittingPlace : MonoBehaviour, ILookObject, IClickableObject
{
    [SerializeField]
    private int _seatId = -1;

    public int SeatId => _seatId;
    public int LastVisitorSeatedId { get; private set; } = -1;

    [SerializeField]
    private GameObject _tooltip;

    private Collider _collider;

    private static int _nextSeatId;
    void Start()
    {
        _collider = GetComponent<Collider>();
        
        Singleton<ExhibitionBehaviour>.Instance.RegisterAvaliAbleSeatPlace(this);
    }

    /// <summary>
    /// The collider is the seat's on/off switch; visitorId records who took the seat and defaults
    /// to -1, and the tooltip is hidden whenever the seat is switched off.
    /// </summary>
    public void SetActive(bool value, int visitorId = -1)
    {
        _collider.enabled = value;
        LastVisitorSeatedId = visitorId;
        if (!value)
            _tooltip.SetActive(false);
    }

    public void OnLocalUserStartLook() => _tooltip.SetActive(true);
    public void OnLocalUserEndLook() => _tooltip.SetActive(false);

    public void OnLocalUserLook()
    {
        
    }

    public void SetIdFromSDK(int id)
    {
        this._seatId = id;
    }


    public void OnLocalUserClick()
    {
        // With no remote visitor waiting, the local visitor sits; otherwise the click places that
        // remote visitor on this seat instead.
        if (Singleton<ExhibitionBehaviour>.Instance.RemoteVisitorForSitting == null)
        { 
            Singleton<ExhibitionBehaviour>.Instance.LocalVisitor.SitDown(this);
            return;
        }
        
        Singleton<ExhibitionBehaviour>.Instance.SitRemoteVisitorOnSeat(this);
    }

    public void OnLocalUserClickFromRemote()
    {
        // The teleport runs first so the local visitor is already at the seat's transform when
        // SitDown runs.
        Singleton<ExhibitionBehaviour>.Instance.LocalVisitor.TeleportTo(transform);
        Singleton<ExhibitionBehaviour>.Instance.LocalVisitor.SitDown(this);
    }

    void SetId()
    {
        _seatId = _nextSeatId;
        _nextSeatId++;
    }
    
    [ContextMenu("SetIds")]
    public void SetIdForAllAeats()
    {
       
    }
}
