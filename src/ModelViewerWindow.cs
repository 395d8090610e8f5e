/*
 * Shows one model in its own view, where the mouse rotates and zooms it, and gives it a list of
 * legacy animation clips with play controls. SetModel replaces the current model and wraps it so
 * its pivot sits at its box collider's mid-height. It then attaches a ModelTransformator and
 * rebuilds the animation rows from an AnimationExtension, whose StateChangedEvent keeps the play
 * toggle and row highlight in step. Look and scroll input reach the transformator only while the
 * window is open and _pointerOnUi is false. The hover handlers on the animation window and on the
 * armament page share that flag. Each call to Initialize adds another pair of hover handlers, so
 * it is meant to run once.
 */
using System.Collections.Generic;
using TriLibCore.Extensions;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class ModelViewerWindow : UICanvasWindow
{
    [SerializeField]
    private Camera _viewCamera;
    [SerializeField]
    private Transform _modelPlace;
    [SerializeField]
    private AnimationRow _animationPrefab;
    [SerializeField]
    private RectTransform _animationsContainer;
    [SerializeField]
    private LanrolinToggle _playSwitchToggle;
    [SerializeField]
    private GameObject _animationWindow;
    private ExhibitionUI _parentUI;
    private GameObject _currentModel;
    private ModelTransformator _currentModelTransformator;
    private ArmamentPage _armamentWindow;
    private AnimationExtension _currentAnimations;
    private AnimationInfo _animationInfo;
    /// <summary>
    /// True while the pointer is over the animation window or the armament page, so dragging or
    /// scrolling on those panels does not move the model.
    /// </summary>
    private bool _pointerOnUi;

    public void Initialize(ExhibitionUI parent)
    {
        _parentUI = parent;
        this.Initialize(LanrolinApplication.Instance.InputProvider, null);
        PointerOnUIBehaviour_ModelView pointerOnUIBehaviour = this._animationWindow.GetComponent<PointerOnUIBehaviour_ModelView>();
        pointerOnUIBehaviour.PointerEnter += () =>
        {
            _pointerOnUi = true;
        };
        pointerOnUIBehaviour.PointerExit += () =>
        {
            _pointerOnUi = false;
        };
    }

    public void OnCloseClick()
    {
        // Cleared on close so a flag left set by a panel does not block rotation the next time the
        // window opens.
        _pointerOnUi = false;
        CloseWindow();
    }

    public void OnInfoClick()
    {
        if (_armamentWindow != null)
        {
            _armamentWindow.Show();
        }
    }

    public void OnAmnimationClick()
    {
        // The animation window opens only when the current model has clips, so the play and stop
        // handlers find _animationInfo and _currentAnimations set.
        if (_currentAnimations != null)
        {
            _animationWindow.SetActive(true);
        }
    }

    public async void SetModel(ModelPodium parentPodium, GameObject model, ArmamentPage armamentWindow)
    {
        _animationWindow.SetActive(false);

        if (_currentModel != null)
        {
            // Destroying _currentModel removes the pivot wrapper together with the model inside
            // it. Unhooking the old AnimationExtension stops its state changes from reaching this
            // window's toggle and rows.
            Destroy(_currentModel);
            if (_currentAnimations != null)
            {
                _currentAnimations.StateChangedEvent -= ActiveAnimation_StateChangedEvent;
            }
            // Destroy takes effect at the end of the frame, so waiting lets the old object go
            // before the new one is placed under _modelPlace.
            await new WaitForEndOfFrame();
        }

        // Strips the interaction component and physics body so the displayed object is not moved
        // by physics once it is parented to _modelPlace.
        Destroy(model.GetComponent<InteractiveBehaviour>());
        Destroy(model.GetComponent<Rigidbody>());
        // From here on, model is the wrapper: it becomes _currentModel, receives the transformator
        // and is what the next call destroys.
        model = RecalculatePivotToCenter(model);
        model.transform.parent = _modelPlace;
        model.transform.localPosition = Vector3.zero;
        model.transform.localRotation = Quaternion.identity;

        _currentModel = model;
        _currentModelTransformator = _currentModel.AddComponent<ModelTransformator>();

        _armamentWindow = armamentWindow;
        if (_armamentWindow != null)
        {
            _armamentWindow.SetLayerOrder(800);
            // The page gets its handler on the first call only, as models share it.
            if (this._armamentWindow.GetComponent<PointerOnUIBehaviour_ModelView>() == null)
            {
                PointerOnUIBehaviour_ModelView pointerOnUIBehaviour = this._armamentWindow.gameObject.AddComponent<PointerOnUIBehaviour_ModelView>();
                pointerOnUIBehaviour.PointerEnter += () =>
                {
                    _pointerOnUi = true;
                };
                pointerOnUIBehaviour.PointerExit += () =>
                {
                    _pointerOnUi = false;
                };
            }
        }

        CleareAnimationList();
        // Only the first Animation in the hierarchy is used, and its first clip starts as the
        // active one in the Stopped state.
        Animation animation = model.GetComponentInChildren<Animation>();

        if (animation != null && animation.GetClipCount() > 0)
        {
            _animationInfo = new AnimationInfo()
            {
                HasAnimation = true,
                ActiveAnimationName = animation.GetAllAnimationClips()[0].name,
                AnimationState = LanrolinAnimationState.Stopped
            };

            _currentAnimations = new AnimationExtension(animation, _animationInfo);

            var skinnedMeshes = new List<SkinnedMeshRenderer>();
            model.GetComponentsInChildren(true, skinnedMeshes); 

            // Skinned meshes recompute their bounds every frame, so an animated mesh is not culled
            // when it moves outside its rest-pose bounds.
            foreach (var mesh in skinnedMeshes)
            {
                mesh.updateWhenOffscreen = true;
            }
        }
        else
        {
            _currentAnimations = null;
        }

        if (_currentAnimations != null)
        {
            _currentAnimations.StateChangedEvent += ActiveAnimation_StateChangedEvent;
            CreateAnimationList();
        }
    }

    public void OnPlayingAnimationStateSwitch(bool isPlaying)
    {
        _animationInfo.AnimationState = isPlaying ? LanrolinAnimationState.Playing : LanrolinAnimationState.Paused;
        _currentAnimations.Apply(_animationInfo);
    }

    public void OnStopAnimationClick()
    {
        _animationInfo.AnimationState = LanrolinAnimationState.Stopped;
        _currentAnimations.Apply(_animationInfo);
    }

    public override void OnRawLookDeltaUpdate(Vector2 lookDelta)
    {
        if (_currentModelTransformator == null)
        {
            return;
        }
        if (!IsOpened)
        {
            return;
        }
        if (_pointerOnUi)
        {
            return;
        }

        // Look deltas pass on only while the left button is held, so plain mouse movement over the
        // view does not turn the model.
        if (Mouse.current.leftButton.isPressed)
        {
            _currentModelTransformator.OnDeltaUpdate(lookDelta);
        }
    }

    public override void OnScrollDeltaUpdate(float zoomDelta)
    {
        if (_currentModelTransformator == null)
        {
            return;
        }
        if (!IsOpened)
        {
            return;
        }
        if (_pointerOnUi)
        {
            return;
        }

        _currentModelTransformator.OnScrollUpdate(zoomDelta);
    }

    /// <summary>
    /// Puts target inside a new empty parent, shifted down by half its BoxCollider height, so the
    /// parent's origin is raised above the model's own origin. For a collider 2 units tall, the
    /// model sits at local y -1. The target must carry a BoxCollider.
    /// </summary>
    private GameObject RecalculatePivotToCenter(GameObject target)
    {
        var wrap = new GameObject(target.name + "_PivotWrap");
        var size = target.GetComponent<BoxCollider>().size;
        target.transform.parent = wrap.transform;
        target.transform.localPosition = new Vector3(0, -size.y / 2, 0);
        return wrap;
    }

    private void CreateAnimationList()
    {
        foreach (var animation in _currentAnimations)
        {
            // One row per clip. The row whose name matches CurrentPlayedAnimation starts
            // highlighted, and clicks go to Animatiom_Click.
            Instantiate(_animationPrefab, _animationsContainer).Initialize(
                animation: animation,
                clickCallback: Animatiom_Click,
                highlight: _currentAnimations.CurrentPlayedAnimation.name == animation.name);
        }
    }

    private void Animatiom_Click(AnimationState animation, int index)
    {
        _animationInfo.ActiveAnimationName = animation.name;
        _animationInfo.AnimationState = LanrolinAnimationState.Playing;
        _currentAnimations.Apply(_animationInfo);
    }

    private void ActiveAnimation_StateChangedEvent(AnimationInfo animationInfo)
    {
        // SetIsOnWithoutNotify keeps this sync from firing the toggle's listeners. Every child of
        // the container must carry an AnimationRow.
        _playSwitchToggle.SetIsOnWithoutNotify(animationInfo.AnimationState == LanrolinAnimationState.Playing);

        for (int i = 0; i < _animationsContainer.childCount; i++)
        {
            _animationsContainer.GetChild(i).GetComponent<AnimationRow>().SetHighlightByAnimationName(animationInfo.ActiveAnimationName);
        }
    }

    private void CleareAnimationList()
    {
        // Destroy is deferred, so childCount stays fixed during the loop. DetachChildren then
        // empties the container at once, so the rows built right after are the only children.
        for (int i = 0; i < _animationsContainer.childCount; i++)
        {
            Destroy(_animationsContainer.GetChild(i).gameObject);
        }
        _animationsContainer.DetachChildren();
    }
}
