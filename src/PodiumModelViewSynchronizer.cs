/*
 * Shares a podium model's rotation between users so that only one person at a time rotates it.
 * Starting local navigation creates a timestamped claim that is sent with the rotation every 0.3
 * seconds; peers block their own input and ease toward the received rotation. The earlier
 * timestamp wins a collision, and timestamp zero releases the model.
 */
using UnityEngine;

using Lanrolin.Network;

public class PodiumModelViewSynchronizer
{
    private Transform _transform;
    private float _timer;
    private float _sendDelay = 0.3f;

    private ModelPodium _parentPodium;
    private InteractiveBehaviour _currentIteractor;

    private bool _localNavigatingNow;
    private long _sharingNavigatingTimestamp;

    private Quaternion _nextRemoteRotation = Quaternion.identity;

    /// <summary>
    /// Safe to call again for a new model: handlers move off the old interactor, and if a remote
    /// user holds the model, the new interactor starts blocked.
    /// </summary>
    public void Initialize(ModelPodium podium, GameObject model)
    {
        if (_currentIteractor != null)
        {
            _currentIteractor.OnStartNavigate -= Iteractor_OnStartNavigate;
            _currentIteractor.OnEndNavigate -= Iteractor_OnEndNavigate;
        }

      
        _parentPodium = podium;
        _transform = model.transform;
        _currentIteractor = model.GetComponent<InteractiveBehaviour>();
        _currentIteractor.OnStartNavigate += Iteractor_OnStartNavigate;
        _currentIteractor.OnEndNavigate += Iteractor_OnEndNavigate;

        if (!_localNavigatingNow && _sharingNavigatingTimestamp != 0)
            _currentIteractor.SetInteractiveBlock(true);

    }

    private void Iteractor_OnStartNavigate()
    {
        // The model is claimed only when nobody, local or remote, currently holds it.
        if (_sharingNavigatingTimestamp == 0)
        {
            _sharingNavigatingTimestamp = System.DateTimeOffset.Now.ToUnixTimeMilliseconds();
            _localNavigatingNow = true;
            SendModelTransform();
        }
    }

    private void Iteractor_OnEndNavigate()
    {
        if (_localNavigatingNow)
        {
            _localNavigatingNow = false;
            _sharingNavigatingTimestamp = 0;
            SendModelTransform();
        }
    }


    public void Update()
    {
        if (_transform == null || !_parentPodium.EnableNetworkSynchronization)
            return;

        if (_timer >= _sendDelay)
        {
            if (_localNavigatingNow)
                SendModelTransform();
            _timer = 0;
        }

        _timer += Time.deltaTime;

        var delta = _transform.localRotation * Quaternion.Inverse(_nextRemoteRotation);
        delta.ToAngleAxis(out float resultingAngle, out Vector3 axis);

        // ToAngleAxis gives degrees. The model eases toward the target when it is more than 3
        // degrees off or when a remote user holds it, moving Time.deltaTime of the remaining gap
        // each frame, about 1/60 at 60 fps.
        if (resultingAngle > 3f || (!_localNavigatingNow && _sharingNavigatingTimestamp != 0))
            _transform.localRotation = Quaternion.LerpUnclamped(_transform.localRotation, _nextRemoteRotation, Time.deltaTime);
    }

    public void ReceiveModelTransform(byte[] data, int offset)
    {
        var stream = new NetworkStream(data, offset);

        
        // Reading starts at the timestamp, so offset must point past the three ints that
        // SendModelTransform writes first. Example: a local claim of 1000 and a remote claim of
        // 900 mean the remote user started first, takes over and blocks local input; a remote
        // claim of 1100 is ignored.
        var timestamp = stream.ReceiveNextLong();
        if (timestamp == 0)
        {
            _currentIteractor?.SetInteractiveBlock(false);
            _sharingNavigatingTimestamp = 0;
        }
        else if (_sharingNavigatingTimestamp == 0)
        { 
            _sharingNavigatingTimestamp = timestamp;
            _currentIteractor?.SetInteractiveBlock(true);
        }
        else if (timestamp < _sharingNavigatingTimestamp)
        {
            _sharingNavigatingTimestamp = timestamp;
            _localNavigatingNow = false;
            _currentIteractor?.SetInteractiveBlock(true);
        }
        else if (timestamp > _sharingNavigatingTimestamp)
            return;
        _nextRemoteRotation = stream.ReceiveNextQuaternion();
    }

    private void SendModelTransform()
    {
        // The target is set to the sent rotation so the easing in Update does not pull the model
        // away from where the local user left it.
        _nextRemoteRotation = _transform.localRotation;
        var stream = new NetworkStream();

        stream.SendNextInt((int)Lanrolin.Network.Protocols.MessageTypes.MODEL_TRANSFORM);
        stream.SendNextInt(_parentPodium.ParentZone.Id);
        stream.SendNextInt(_parentPodium.ID);

        stream.SendNextLong(_sharingNavigatingTimestamp);
        stream.SendNextQuaternion(_transform.localRotation);

        ExhibitionBehaviour.Instance.Multiplayer.SendNetworkMessage(stream.ToArray());
        stream.Dispose();
    }
}
