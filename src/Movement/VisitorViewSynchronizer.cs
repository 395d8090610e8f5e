using UnityEngine;
using Lanrolin.Network;

/// <summary>
/// Shares the local visitor's position, facing and sitting with the others, and moves a remote
/// visitor smoothly towards what was last received from it.
/// </summary>
public class VisitorViewSynchronizer : MonoBehaviour
{
    [SerializeField] private float _sendInterval = 0.1f;
    [SerializeField] private float _followSpeed = 10f;
    /// <summary>
    /// A remote visitor further than this from its received position (a teleport) jumps there.
    /// </summary>
    [SerializeField] private float _jumpDistance = 5f;

    private Visitor _visitor;
    private bool _isLocal;
    private float _timer;
    private Vector3 _remotePosition;
    private Quaternion _remoteRotation;

    public void Initialize(bool isLocal, bool isVR, bool isOperator)
    {
        _visitor = GetComponent<Visitor>();
        _isLocal = isLocal;
        _remotePosition = transform.position;
        _remoteRotation = transform.rotation;
        // An operator flies unseen, so the others don't show its avatar.
        if (!isLocal && isOperator)
        {
            _visitor.SetVisiblity(false);
        }
    }

    public void ReceiveState(byte[] data, int offset)
    {
        var stream = new NetworkStream(data, offset);
        _remotePosition = stream.ReceiveNextVector3();
        _remoteRotation = stream.ReceiveNextQuaternion();
        _visitor._animator.SetBool("Sit", stream.ReceiveNextBool());
        if (Vector3.SqrMagnitude(_remotePosition - transform.position) > _jumpDistance * _jumpDistance)
        {
            transform.position = _remotePosition;
            transform.rotation = _remoteRotation;
        }
    }

    private void Update()
    {
        if (_isLocal)
        {
            _timer += Time.deltaTime;
            Multiplayer multiplayer = Singleton<ExhibitionBehaviour>.Instance.Multiplayer;
            if (_timer >= _sendInterval && multiplayer.IsConnected)
            {
                _timer = 0f;
                var stream = new NetworkStream();
                stream.SendNextInt((int)Protocols.MessageTypes.VISITOR_TRANSFORM);
                stream.SendNext(transform.position);
                stream.SendNext(transform.rotation);
                stream.SendNextBool(_visitor.IsSitting);
                multiplayer.SendNetworkMessage(stream.ToArray());
                stream.Dispose();
            }
            return;
        }

        Vector3 previous = transform.position;
        float t = Mathf.Clamp(Time.deltaTime * _followSpeed, 0f, 1f);
        transform.position = Vector3.Lerp(previous, _remotePosition, t);
        transform.rotation = Quaternion.LerpUnclamped(transform.rotation, _remoteRotation, t);
        _visitor._animator.SetFloat("Speed", (transform.position - previous).magnitude / Time.deltaTime);
    }
}
