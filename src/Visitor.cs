/*
 * Drives one exhibition visitor avatar, for either the local user or a remote one. Initialize must
 * run first: it stores the profile, sets up the view synchronizer and a child CameraTarget
 * transform, and for the local visitor subscribes to right clicks, which start a walk to the
 * clicked point or a teleport there. OnWorldviewChanged picks the movement strategy and camera
 * target height for each view mode, and zoom and auto-walk then act through that strategy and
 * target. Sitting, teleporting and trigger-driven zone entry and exit report their state to the
 * ExhibitionBehaviour singleton, and zone handling runs only for the local visitor.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using LanrolinSDK;
using I2.Loc;

/// <summary>
/// Camera target heights used by Visitor. ResetCameraTarget applies them on a view change, and
/// ApplyZoom applies them while zooming.
/// </summary>
public class WorldviewVisitorSettings
{
    /// <summary>
    /// OnWorldviewChanged overwrites this for each view mode (1.7, 2.5 or 0), and ResetCameraTarget
    /// copies it into CurrentTargetOffset.
    /// </summary>
    public float CameraTargetResetOffsetY = 2.5f;
    // Strat and End param of Lerp ZoomForMaxCameraTargetOffset and ZoomForMinCameraTargetOffset segments
    public float CameraTargetMinZoomOffsetY = 1.7f;
    public float CameraTargetMaxZoomOffsetY = 2.5f;
    public float ZoomForMaxCameraTargetOffset = 2f;
    public float ZoomForMinCameraTargetOffset = 0.45f;

    /// <summary>
    /// Only ResetCameraTarget writes this. ApplyZoom moves the camera target without updating it.
    /// </summary>
    public Vector3 CurrentTargetOffset = Vector3.up * 2.5f;
}

public class Visitor : MonoBehaviour, IClickableObject, ICameraTargetOwner, ISitable
{
    [SerializeField]
    private float _verticalVelocity;
    [SerializeField]
    private LayerMask _groundDetectingLayerMask;
    [SerializeField]
    private float _animationSmothFactor = .5f;

    #region move settings
    public bool IsVisible { get; private set; } = true;
    public VisitorViewSynchronizer ViewSynchronizer { get; private set; }
    public CommunicationAgent CommunicationAgent { get; private set; }
    public UserProfile Profile { get; private set; }

    [Header("Movement Settings")]
    [SerializeField] private float _moveSpeed = 1.0f;
    [SerializeField] private float _moveBoostSpeed = 3.5f;
    [SerializeField] private float _rotationAnglePerSecond = 90.0f;
    [SerializeField] private float _gravity = -9.81f;
    [SerializeField] private float _jumpHeight = 1.0f;
    [SerializeField] private float _jumpBoostHeight = 1.5f;
    #endregion

    #region components and VARS
    [Header("Components")]
    [SerializeField] public CharacterController _characterController;
    [SerializeField] public Animator _animator;
    [SerializeField] public TMPro.TextMeshProUGUI _displayNameField;
    [SerializeField] public Animator _displaySpeakingAnimator;
    [SerializeField] public ParticleSystem _particleSystem;

    private bool _isLocalVisitor;
    private Vector3 _standUpPosition = Vector3.zero;
    private bool _isWalkByNavMeshAgent;
    private bool _isSitting;
    private SittingPlace _currentSittingPlace;
    private Transform _transform;
    private IVoiceSubzone _currentSubzone;
    private Zone _currentZone;
    [SerializeField]
    private Transform _avatarSitPlace;

    /// <summary>
    /// Используется для таргетирования камеры на посетителе. 
    /// Все изменения, связанные с жестами мыши - накладываются на него. Тем самым жизнь камеры разделена на 2 независимых этапа.
    /// Когда жесты заканчиваются - стратегии управления телом посетителя - меняют Дочерние элементы _transform. 
    /// Таким образом после каждых изменения свойств жестов мыши - положение CameraTarget обнуляется. 
    /// </summary>
    private Transform _cameraTarget;
    private WorldviewVisitorSettings _worldviewSettings = new WorldviewVisitorSettings();
    /// <summary>
    /// Все операции изменения _cameraTarget содержатся в данном классе.
    /// Любой поворот и сдвиг родительского тела изменяют параметры _cameraTargetMoveStrategy.
    /// При изменении параметров жестов происходит сдвиг CameraTarget. 
    /// </summary>
    private CameraTargetOwnerMoveBehaviour _currentMoveStrategy;
    private Coroutine _cameraTargetOffsetCoroutine;
    #endregion

    #region interface's props
    public bool IsSitting { get { return _isSitting; } }
    public float CurrentSpeed { get; set; }
    public Zone CurrentZone { get { return _currentZone; } }
    /// <summary>
    /// True for three roles: Admin, Speaker and GrandMaster. It reads Profile, so it needs
    /// Initialize to have run.
    /// </summary>
    public bool HasSpeakerRole => Profile.AccessRole == ExhibitionAccessRole.Admin
        || Profile.AccessRole == ExhibitionAccessRole.Speaker || Profile.AccessRole == ExhibitionAccessRole.GrandMaster;

    public CameraTargetOwnerMoveBehaviour OwnerMoveBehaviour { get { return _currentMoveStrategy; } }

    public Transform CameraTarget { get { return _cameraTarget; } }

    public Transform Owner { get { return _transform; } }
    #endregion

    /// <summary>
    /// Start reads Profile and _isLocalVisitor, so this must be called before the visitor's first
    /// Start.
    /// </summary>
    public void Initialize(bool isLocal, UserProfile profile)
    {
        _isLocalVisitor = isLocal;
        this.Profile = profile;
        ViewSynchronizer = GetComponent<VisitorViewSynchronizer>();
        ViewSynchronizer.Initialize(isLocal, profile.isVR, Profile.AccessRole == ExhibitionAccessRole.Operator);
        CommunicationAgent = new CommunicationAgent();

        // The camera target is a child of the visitor, so it follows the body, and offsets on it
        // are local to the body.
        _cameraTarget = new GameObject("CameraTarget").transform;
        _cameraTarget.parent = transform;
        ResetCameraTarget();

        // Only the local visitor subscribes to right clicks. OnDestroy unsubscribes under the same
        // condition.
        if (isLocal)
        {
            Singleton<LanrolinApplication>.Instance.InputProvider.RightClickEvent += InputProvider_RightClickEvent;
        }
    }

    private void InputProvider_RightClickEvent(RaycastHit hit)
    {
        // Accepts only surfaces whose normal is less than 40 degrees from straight up, so clicks
        // on walls and steep slopes are ignored.
        if (Vector3.Angle(hit.normal, Vector3.up) < 40f)
        {
            StartAutoMoveToPoint(hit.point);
        }
    }

    private void StartAutoMoveToPoint(Vector3 point)
    {
        if(_isSitting)
        {
            StandUp();
        }

        // A squared distance above 625 means more than 25 units away. Such targets are reached by
        // teleport, and any running walk is stopped and its state cleared first.
        if(Vector3.SqrMagnitude(_transform.position - point) > 625)
        {
            if (_autoMoveRoutine != null)
            {
                StopCoroutine(_autoMoveRoutine);
                OnAutoMoveRoutineStopped();
            }
            TeleportTo(point);
            return;
        }

        // If a walk is already running, only the target point changes. The coroutine reads
        // _autoMoveTargetPoint every frame, so it turns toward the new point.
        _autoMoveTargetPoint = point;
        if(_autoMoveRoutine == null)
        {
            _autoMoveRoutine = StartCoroutine(AutoMoveProcess());
        }
    }

    private Vector3 _autoMoveTargetPoint = Vector3.zero;
    private Coroutine _autoMoveRoutine;
    /// <summary>
    /// Each frame this feeds a move and a turn toward _autoMoveTargetPoint into the current move
    /// strategy, always with key 100. It ends once the visitor is within 1 unit of the target
    /// (squared distance 1).
    /// </summary>
    private System.Collections.IEnumerator AutoMoveProcess()
    { 
        float previousSqrDistance = Vector3.SqrMagnitude(_transform.position - _autoMoveTargetPoint);
        float sqrDistance = previousSqrDistance;
        float notChangedDistanceTime = 0f;
        // Switches the strategy to key 100, the same key passed to ApplyMove and ApplyTurn below.
        // OnAutoMoveRoutineStopped switches it back to the default.
        _currentMoveStrategy.SetKeyForAcceptData(100);
        while (sqrDistance > 1f)
        {
            Vector3 moveDirection = (_autoMoveTargetPoint - _transform.position).normalized;
            Vector3 deltaAngle = Quaternion.FromToRotation(_transform.forward, moveDirection).eulerAngles;
            // Full speed beyond 10 units (squared distance 100), half speed closer in.
            float moveSpeed = sqrDistance > 100f ? 1f : 0.5f;
            _currentMoveStrategy.ApplyMove(moveDirection, Vector3.forward, moveSpeed, 100);
            _currentMoveStrategy.ApplyTurn(Quaternion.Euler(0, ClampAngle(deltaAngle.y, -360f, 360f), 0), 100);
            yield return new WaitForEndOfFrame();
            sqrDistance = Vector3.SqrMagnitude(_transform.position - _autoMoveTargetPoint);
            // A frame counts as stuck when the distance changes slower than 0.25 units a second.
            // Stuck time adds up over the whole walk, and past 1 second the visitor is teleported to
            // the target.
            if(Math.Abs(Math.Sqrt(previousSqrDistance) - Math.Sqrt(sqrDistance)) < 0.25f * Time.deltaTime)
            {
                notChangedDistanceTime += Time.deltaTime;
            }
            previousSqrDistance = sqrDistance;
            // After the teleport the loop still holds the distance measured before it, so it exits
            // only after the next frame's measurement.
            if(notChangedDistanceTime > 1.0f)
            {
                TeleportTo(_autoMoveTargetPoint);
            }
        }

        OnAutoMoveRoutineStopped();
    }

    /// <summary>
    /// Shared cleanup for a walk that finishes and for one stopped early by StartAutoMoveToPoint.
    /// Clearing _autoMoveRoutine lets the next click start a new coroutine.
    /// </summary>
    private void OnAutoMoveRoutineStopped()
    {
        _autoMoveRoutine = null;
        _autoMoveTargetPoint = Vector3.zero;
        _currentMoveStrategy.SetKeyForAcceptDataToDefault();
        Debug.Log("Stopped");
    }

    /// <summary>
    /// Puts the camera target straight above the body at CameraTargetResetOffsetY with no local
    /// rotation. This drops any zoom offset.
    /// </summary>
    public void ResetCameraTarget()
    {
        _cameraTarget.localRotation = Quaternion.identity;
        _worldviewSettings.CurrentTargetOffset = Vector3.up * _worldviewSettings.CameraTargetResetOffsetY;
        _cameraTarget.localPosition = _worldviewSettings.CurrentTargetOffset;
    }

    public void ApplyZoom(float value)
    {
        // Values at or outside the zoom range are ignored, and any smoothing already running keeps
        // going.
        if (value <= _worldviewSettings.ZoomForMinCameraTargetOffset ||
            value >= _worldviewSettings.ZoomForMaxCameraTargetOffset)
            return;

        if (_cameraTargetOffsetCoroutine != null)
        {
            StopCoroutine(_cameraTargetOffsetCoroutine);
            _cameraTargetOffsetCoroutine = null;
        }

        // Maps the zoom onto 0..100. For example, 1.225 with range 0.45..2 gives 0.775 / 0.0155 =
        // 50.
        float normalizedZoomPercent = (value - _worldviewSettings.ZoomForMinCameraTargetOffset) /
            ((_worldviewSettings.ZoomForMaxCameraTargetOffset - _worldviewSettings.ZoomForMinCameraTargetOffset) / 100);

        // At 50 percent, delta = (2.5 - 1.7) / 100 * 50 = 0.4, so the target offset is 1.7 + 0.4 =
        // 2.1. A larger zoom value lifts the camera target higher.
        float delta = (_worldviewSettings.CameraTargetMaxZoomOffsetY - _worldviewSettings.CameraTargetMinZoomOffsetY) / 100 * normalizedZoomPercent;

        _cameraTargetOffsetCoroutine = StartCoroutine(SmothUpdateTargetOffset(Vector3.up *
            (_worldviewSettings.CameraTargetMinZoomOffsetY + delta)));
    }

    /// <summary>
    /// Runs for 30 frames, and each frame closes 1/30 of the remaining gap. After 30 frames about
    /// 64% of the starting gap is covered, because (29/30)^30 is about 0.36.
    /// </summary>
    System.Collections.IEnumerator SmothUpdateTargetOffset(Vector3 targetOffset)
    {
        float frameCount = 0;
        float lerpFactorPerFrame = .033333335f;

        while (frameCount < 30)
        {
            _cameraTarget.localPosition = Vector3.Lerp(_cameraTarget.localPosition, targetOffset, lerpFactorPerFrame);
            frameCount += 1;

            yield return new WaitForEndOfFrame();
        }
    } 

    /// <summary>
    /// Each view mode sets the reset height, the avatar's visibility, a new move strategy instance
    /// and then resets the camera target, so the new height takes effect at once.
    /// </summary>
    public void OnWorldviewChanged(EWorldviewType viewBehaviour)
    {
        switch (viewBehaviour)
        {
            case EWorldviewType.FirstPerson:
                _worldviewSettings.CameraTargetResetOffsetY = 1.7f;
                // The renderer switch waits 300 or 500 ms; only the latest call's switch is made.
                SetVisiblity(false, 300);
                _currentMoveStrategy = new VisitorGroundMoveBehaviour(_transform, _characterController, _animator);
                ResetCameraTarget();
                break;
            case EWorldviewType.ThirdPerson:
                _worldviewSettings.CameraTargetResetOffsetY = 2.5f;
                SetVisiblity(true, 500);
                _currentMoveStrategy = new VisitorGroundMoveBehaviour(_transform, _characterController, _animator);
                ResetCameraTarget();
                break;
            case EWorldviewType.FreeLookAutorotate:
            case EWorldviewType.FreeLookManualRotate:
                _worldviewSettings.CameraTargetResetOffsetY = 2.5f;
                SetVisiblity(true, 500);
                _currentMoveStrategy = new VisitorGroundMoveBehaviour(_transform, _characterController, _animator);
                ResetCameraTarget();
                break;
            case EWorldviewType.Operator:
                // Operator uses a fly strategy and hides the avatar with no delay. That call still
                // cancels any delayed visibility switch still pending.
                _worldviewSettings.CameraTargetResetOffsetY = 0;
                SetVisiblity(false);
                _currentMoveStrategy = new VisitorFlyMoveBehaviour(_transform, _characterController);
                ResetCameraTarget();
                break;
            case EWorldviewType.PhotoMode:
                _worldviewSettings.CameraTargetResetOffsetY = 1.7f;
                SetVisiblity(true);
                // Photo mode moves the camera target itself rather than the body.
                _currentMoveStrategy = new VisitorPhotoModeBehaviour(_cameraTarget);
                ResetCameraTarget();
                break; 
            default:
                Debug.LogError($"Visitor uncknown {viewBehaviour} worldview type");
                break;            
        }
    }

    #region BASIC_Methods
    /// <summary>
    /// Cached here because Awake runs before Initialize and before any movement or teleport code
    /// reads _transform.
    /// </summary>
    private void Awake() => _transform = transform;

    private void Start()
    {
        if (_isLocalVisitor)
        {
            if (!Profile.isVR)
            {
                // The local non-VR avatar replaces the serialized sit anchor with the SitPlace
                // bone under Armature/Hips, which SitDown aligns to the seat.
                _avatarSitPlace = _transform.Find("Armature").Find("Hips").Find("SitPlace");
            }
        }
        else
        {
            if (_displayNameField != null)
            {
                _displayNameField.text = Profile.DisplayName;
            }
            // Remote visitors get a capsule collider centred 1 unit up with height 1.8, spanning
            // 0.1 to 1.9 above the origin. This makes them clickable and lets them collide.
            CapsuleCollider collider = gameObject.AddComponent<CapsuleCollider>();
            collider.height = 1.8f;
            collider.radius = 0.3f;
            collider.center = new Vector3(0, 1, 0);
        }
    }

    /// <summary>
    /// Incremented by every SetVisiblity call. A waiting call applies its change only if no later
    /// call has incremented it since.
    /// </summary>
    private int _visibilityCallCount;

    /// <summary>
    /// Async void: callers cannot await it, and an exception here is not passed back to the caller.
    /// A call made while an earlier one waits drops the earlier one's switch.
    /// </summary>
    public async void SetVisiblity(bool isVisible, int delayMs = 0)
    {
        // The captured number is compared after the delay. For example, a FirstPerson hide (300
        // ms) followed quickly by a ThirdPerson show leaves only the show in effect.
        int call = ++_visibilityCallCount;
        await Task.Delay(delayMs);
        if (call != _visibilityCallCount)
        {
            return;
        }

        foreach (var renderer in GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            renderer.enabled = isVisible;
        }
        IsVisible = isVisible;
    }
    /// <summary>
    /// Sets the emoji texture on the particle renderer's material, plays the particles, and stops
    /// them after one awaited end of frame.
    /// </summary>
    public async void ExpressEmoji(Texture2D texture)
    {
        if (_particleSystem != null)
        {
            _particleSystem.GetComponent<Renderer>().material.SetTexture("_BaseMap", texture);
            _particleSystem.Play();

            await new WaitForEndOfFrame();

            // Stop with default arguments halts emission only, so particles already emitted live
            // out their lifetime.
            _particleSystem.Stop();
        }
    }

    public void SetActiveSpeakSign(bool isActive)
    {
        if (_displaySpeakingAnimator != null)
        {
            _displaySpeakingAnimator.SetBool("Speaking", isActive);
        }
    }

    public void OnBodyMoveByCamera(Vector2 dir, float speed)
    {
        _animator.SetFloat("Speed", speed);
        _animator.SetFloat("MoveDirectionRelativeForward", dir.y);
        _animator.SetFloat("MoveDirectionsRelativeRight", dir.x);
    }

    /// <summary>
    /// Resets all movement animator parameters to zero, including RotateAngle, which
    /// OnBodyMoveByCamera leaves alone.
    /// </summary>
    public void OnBodyStay()
    {
        _characterController.Move(Vector3.zero);
        _animator.SetFloat("Speed", 0f);
        _animator.SetFloat("MoveDirectionRelativeForward", 0f);
        _animator.SetFloat("MoveDirectionsRelativeRight", 0f);
        _animator.SetFloat("RotateAngle", 0f);
    }

    /// <summary>
    /// Speed is interpolated by accelerationPercent between _moveSpeed and _moveBoostSpeed. For
    /// example, 0.5 gives 1 + 0.5 * 2.5 = 2.25 units per second.
    /// </summary>
    public void OnBodyFly(Vector2 direction, Quaternion deltaRotation, float accelerationPercent, float strongVerticalAcceleration, Vector2 mouseSesivity)
    {
        float actualSpeed = _moveSpeed + accelerationPercent * (_moveBoostSpeed - _moveSpeed);
        direction *= actualSpeed;
        Vector3 result = _transform.TransformDirection(new Vector3(direction.x, 0, direction.y));

        // The roll component is zeroed so flying never tilts the body sideways.
        Vector3 resRotation = (_transform.rotation * deltaRotation).eulerAngles;
        resRotation.z = 0;

        // The turn is capped at _rotationAnglePerSecond scaled by the larger mouse sensitivity
        // axis, so a large deltaRotation is reached over several frames.
        _transform.rotation = Quaternion.RotateTowards(_transform.rotation, Quaternion.Euler(resRotation), _rotationAnglePerSecond * Math.Max(mouseSesivity.x, mouseSesivity.y) * Time.deltaTime);

        // Added after TransformDirection, so vertical motion is along world up regardless of the
        // body's pitch.
        result.y += strongVerticalAcceleration * actualSpeed;
        _characterController.Move(result * Time.deltaTime);
    }

    /// <summary>
    /// Shifts an angle by 360 once if it lies outside -360..360, then clamps it to the given range.
    /// </summary>
    static float ClampAngle(float lfAngle, float lfMin, float lfMax)
    {
        if (lfAngle < -360F)
            lfAngle += 360F;
        if (lfAngle > 360F)
            lfAngle -= 360F;
        return Mathf.Clamp(lfAngle, lfMin, lfMax);
    }

    /// <summary>
    /// Сидит на кресле, которое можно занять и выйти из кресла 
    /// </summary>
    public async void SitDown(SittingPlace seat)
    {
        // Moving from one seat to another first reports the old seat as free.
        if(_currentSittingPlace != null)
        {
            Singleton<ExhibitionBehaviour>.Instance.Multiplayer.SendSeatStatus(_currentSittingPlace.SeatId, false);
            _currentSittingPlace = null;
        }

        // The controller is disabled so the direct position changes below are not overridden by
        // the CharacterController.
        _characterController.enabled = false;
        _animator.SetBool("Sit", true);
        // Waits one update so the Sit pose is applied and _avatarSitPlace has moved before it is
        // measured.
        await new WaitForUpdate();
        _standUpPosition = seat.transform.position;
        Vector3 move = seat.transform.position - _avatarSitPlace.position;
        _transform.position += move;
        _transform.forward = seat.transform.forward;
        // The second measurement corrects any offset left after the pose settles. _isSitting
        // becomes true only after both passes.
        await new WaitForUpdate();
        Vector3 drift = seat.transform.position - _avatarSitPlace.position;
        _transform.position += drift;
        _currentSittingPlace = seat;
        _isSitting = true;
        Singleton<ExhibitionBehaviour>.Instance.Multiplayer.SendSeatStatus(_currentSittingPlace.SeatId, true);
    }




    /// <summary>
    /// Expects _currentSittingPlace to be set, which the callers in this class ensure by checking
    /// _isSitting first. The body returns to the seat's position.
    /// </summary>
    public void StandUp()
    {
        _isSitting = false;
        _animator.SetBool("Sit", false);
        _transform.position = _standUpPosition;
        _characterController.enabled = true;
        ResetCameraTarget();
        Singleton<ExhibitionBehaviour>.Instance.Multiplayer.SendSeatStatus(_currentSittingPlace.SeatId, false);
        _currentSittingPlace = null;
    }

    /// <summary>
    /// Used for teleports to a marked point: the body takes both the point's position and its
    /// rotation.
    /// </summary>
    public void TeleportTo(Transform endPoint)
    {
        // Inside a voice subzone it rejoins the parent zone's channel as FarField and keeps the
        // zone fields. Otherwise it leaves the current zone and clears both fields.
        if (_currentSubzone != null)
        {
            Singleton<ExhibitionBehaviour>.Instance.CommunicationProvider.JoinToChannel(_currentSubzone.ParentZone.VoiceZoneConnectInfo, false, null, ZoneSoundType.FarField);
        }
        else if (_currentZone != null)
        {
            Singleton<ExhibitionBehaviour>.Instance.OnLocalVisitorSwitchZoneState(_currentZone.Id.ToString(), false);
            _currentZone.LocalVisitorColliderExecuteEvent(false);
            _currentZone = null;
            _currentSubzone = null;
        }

        if (_isSitting)
        {
            StandUp();
        }

        // The controller is turned off around the transform change so the new pose sticks, then
        // the camera is reset to the head.
        _characterController.enabled = false;
        _transform.rotation = endPoint.rotation;
        _transform.position = endPoint.position;
        _characterController.enabled = true;
        Singleton<ExhibitionBehaviour>.Instance.ResetCameraToHead();
    }

    /// <summary>
    /// Same zone and seat handling as the Transform overload, but only the position changes and the
    /// facing is kept.
    /// </summary>
    public void TeleportTo(Vector3 targetPosition)
    {
        if (_currentSubzone != null)
        {
            Singleton<ExhibitionBehaviour>.Instance.CommunicationProvider.JoinToChannel(_currentSubzone.ParentZone.VoiceZoneConnectInfo, false, null, ZoneSoundType.FarField);
        }
        else if (_currentZone != null)
        {
            Singleton<ExhibitionBehaviour>.Instance.OnLocalVisitorSwitchZoneState(_currentZone.Id.ToString(), false);
            _currentZone.LocalVisitorColliderExecuteEvent(false);
            _currentZone = null;
            _currentSubzone = null;
        }

        if (_isSitting)
        {
            StandUp();
        }

        _characterController.enabled = false;
        _transform.position = targetPosition;
        _characterController.enabled = true;
        Singleton<ExhibitionBehaviour>.Instance.ResetCameraToHead();
    }

    public void OnLocalUserClick()
    {
        Singleton<ExhibitionBehaviour>.Instance.UI.ShowVisitorProfile(Profile);
    }
    #endregion

    #region zone enter and exit
    /// <summary>
    /// Trigger handling runs only for the local visitor. Remote visitors return immediately.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (!_isLocalVisitor)
        {
            return;
        }

        Zone zone = other.GetComponent<Zone>();
        if (zone != null)
        {
            // Entering a zone while in a subzone leaves that subzone's channel, clears it and
            // shows a channel change alert with the zone name for 3 seconds.
            if (_currentSubzone != null)
            {
                Singleton<ExhibitionBehaviour>.Instance.CommunicationProvider.LeaveConcreteZoneChannel();
                _currentSubzone = null;

                Singleton<ExhibitionBehaviour>.Instance.UI.ShowAllert(LocalizationManager.GetTranslation("AllertWindow/ChangeChatChannel") + " " + zone.Name, 3);
            }
            Singleton<ExhibitionBehaviour>.Instance.OnLocalVisitorSwitchZoneState(zone.Id.ToString(), true);
            zone.LocalVisitorColliderExecuteEvent(true);
            _currentZone = zone;
        }
        else
        {
            // A collider counts as a subzone only if it has no Zone component. Entering one only
            // records it and shows an alert.
            var subzone = other.GetComponent<IVoiceSubzone>();
            if (subzone != null)
            {
                _currentSubzone = subzone;
                Singleton<ExhibitionBehaviour>.Instance.UI.ShowAllert(LocalizationManager.GetTranslation("AllertWindow/ChangeChatChannel") + " Meetingroom", 3);
            }
        }

        // Runs for any entered collider with this behaviour, whether or not it was a zone or
        // subzone.
        var onTriggerBehaviour = other.GetComponent<PlayerOnTriggerExecutableBehaviour>();
        if(onTriggerBehaviour != null)
        {
            onTriggerBehaviour.OnTriggerEnterExecute();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!_isLocalVisitor)
        {
            return;
        }

        // Reports leaving for any exited zone, but clears _currentZone only if it is the exited
        // zone. Subzones are not cleared here.
        Zone zone = other.GetComponent<Zone>();
        if (zone != null)
        {
            Singleton<ExhibitionBehaviour>.Instance.OnLocalVisitorSwitchZoneState(zone.Id.ToString(), false);
            zone.LocalVisitorColliderExecuteEvent(false);
            if (_currentZone == zone)
            {
                _currentZone = null;
            }
        }

        var onTriggerBehaviour = other.GetComponent<PlayerOnTriggerExecutableBehaviour>();
        if (onTriggerBehaviour != null)
        {
            onTriggerBehaviour.OnTriggerExitExecute();
        }
    }
    #endregion

    /// <summary>
    /// A VR visitor other than an Operator is removed together with its parent object when it has
    /// one. Any other visitor removes only its own object.
    /// </summary>
    public void Destroy()
    {
        if (Profile.isVR && Profile.AccessRole != ExhibitionAccessRole.Operator)
        {
            if (this.transform.parent == null)
            {
                Destroy(this.gameObject);
            }
            else
            {
                Destroy(this.transform.parent.gameObject);
            }
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    private void OnDestroy()
    {
        ViewSynchronizer.enabled = false;
        // The singleton and its input provider are null-checked before unsubscribing, so the
        // handler is removed only when both are still present.
        if(_isLocalVisitor &&
            Singleton<LanrolinApplication>.Instance != null &&
            Singleton<LanrolinApplication>.Instance.InputProvider != null)
        {
            Singleton<LanrolinApplication>.Instance.InputProvider.RightClickEvent -= InputProvider_RightClickEvent;
        }
    }
}
