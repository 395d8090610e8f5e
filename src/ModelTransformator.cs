/*
 * Lets the user turn and scale a 3D model, or orbit the camera around it, and turns the camera to
 * preset view angles. Rotation input lands in two shared fields, the X angle for horizontal
 * movement and the Y angle for vertical. The camera orbit, the transform rotation and the physics
 * torque each read those fields differently, depending on whether ApplicationBehaviour is in AR or
 * SIMPLE mode. The view-point coroutine writes the same fields to steer the camera, so touch
 * angles are not recalculated while it runs. Start must run before the scale and pivot methods,
 * since it caches the transform and adds the Rigidbody.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class ModelTransformator : MonoBehaviour
{
    [SerializeField]
	public float verticalSpeed = 2f;
    [SerializeField]
	public float horizontalSpeed = 2f;

    [SerializeField] private bool _rotateCameraInSimpleMode = true;
    [SerializeField] private bool _canRotateInAR = true;
    [SerializeField] private float _scaleMin = 0.5f;
    [SerializeField] private float _scaleMax = 2f;
    [SerializeField] private float _scaleSpeed = 1f;
    [SerializeField] private float _rotateSpeed = 5f;
    public bool test;
	public float testX;
	public float testY;
	private float _defaultScale = -10;
	private float _currentScale = 0.01f;
	private Transform _transform;
    private bool _isFirstEnable = true;
    public bool RotateCameraInSimpleMode => _rotateCameraInSimpleMode;
	private Rigidbody _rigidbody;
	private float _touchDistanceDuringScale;
	private float _rotateAngleX;
    private float RotateAngleXProp {
        get => _rotateAngleX;
        set => _rotateAngleX = value;
    }
    private float _rotateAngleY;
    private float RotateAngleYProp
    {
        get => _rotateAngleY;
        set => _rotateAngleY = value;
    }
	private float _rotateAngleXprevious;
	private float _rotateAngleYprevious;
	private Coroutine _rotationToViewPointRoutine;
	/// <summary>
	/// Keyed 0 to 7; each value is a target camera local euler angle, x for pitch and y for yaw, as
	/// read by RotateToViewPointRoutine.
	/// </summary>
	private Dictionary<int, Vector2> _viewPoints = new Dictionary<int, Vector2>();
	private Transform _ovveridedPivot = null;
	#region MonoMethods
	private void Awake()
	{
		_viewPoints.Add(0, new Vector2(30, 349));
		_viewPoints.Add(1, new Vector2(30, 304));
		_viewPoints.Add(2, new Vector2(30, 244));
		_viewPoints.Add(3, new Vector2(30, 210));
		_viewPoints.Add(4, new Vector2(30, 166));
		_viewPoints.Add(5, new Vector2(30, 118));
		_viewPoints.Add(6, new Vector2(30, 61));
		_viewPoints.Add(7, new Vector2(30, 82));
	}
    public void SetScaleConstrants(float min, float max) {
        _scaleMin = min;
        _scaleMax = max;
    }
    /// <summary>
    /// A null pivot makes the camera orbit the model again; the camera turns to face the new centre
    /// over 0.5 s, and the 600 ms wait lets that tween finish before the caller continues.
    /// </summary>
    public async Task OvveridePivot(Transform pivot) {
        _ovveridedPivot = pivot;
        // rotate camera to view pivot
        Quaternion newRotateion = Quaternion.LookRotation((pivot != null ? pivot.position : _transform.position) - Camera.main.transform.position);
        Camera.main.transform.DORotateQuaternion(newRotateion, 0.5f);
        await Task.Delay(600);
    }
	/// <summary>
	/// Valid ids run from 0 to the view point count minus one. In AR mode the call does nothing,
	/// and any running turn is stopped first so only one coroutine drives the angle fields.
	/// </summary>
	public void MoveCameraToViewPoint(int viewPointId)
    {
        if (viewPointId < 0 || viewPointId >= _viewPoints.Count)
        {
            throw new Exception($"Incorrect ViewPoint index: {viewPointId}");
        }
        if (ApplicationBehaviour.Instance.CurrentShowingModelMode == ShowingModelMode.AR) {
            return;
        }

        var target = _viewPoints[viewPointId];
        if (_rotationToViewPointRoutine != null)
        {
            StopCoroutine(_rotationToViewPointRoutine);
        }
        _rotationToViewPointRoutine = StartCoroutine(RotateToViewPointRoutine(target));
    }
	/// <summary>
	/// Works in two passes, pitch then yaw, each skipped when already within 10 degrees. A pitch
	/// gap drives RotateAngleYProp and a yaw gap drives RotateAngleXProp, which
	/// UpdateCameraTransform turns into camera motion; the loops only watch the camera until it
	/// lands within 5 degrees of the target.
	/// </summary>
	private IEnumerator RotateToViewPointRoutine(Vector2 cameraTargetRotation)
	{
		float speed = 3;
		float targetSpeed = 0;
		Vector2 cameraCurrentRotation = Camera.main.transform.localRotation.eulerAngles;

		float angleX = cameraCurrentRotation.x - cameraTargetRotation.x;
		float angleXAbs = Mathf.Abs(angleX);

		// Euler angles run from 0 to 360, so a gap over 180 is turned the other way: camera pitch
		// 350 and target 30 give angleX 320, so the speed is +3.
		if (angleXAbs > 10)
		{
			if(angleXAbs > 180) {
				targetSpeed = speed;
			} else if(angleX > 0) {
				targetSpeed = -speed;
			} else {
				targetSpeed = speed;
			}
			while (!IsCameraUpCorrect() || !InRange(cameraCurrentRotation.x, cameraTargetRotation.x))
			{
				// Eases the speed 5% toward the target each frame and snaps it once within 1.5 of
				// it, so 2.6 heading for 3 becomes 3.
				RotateAngleYProp = Mathf.Lerp(RotateAngleYProp, targetSpeed, 0.05f);
				if (Mathf.Abs(targetSpeed) - Mathf.Abs(RotateAngleYProp) < 1.5f)
				{
					RotateAngleYProp = targetSpeed;
				}

				cameraCurrentRotation = Camera.main.transform.localRotation.eulerAngles;
				yield return null;
			}
            RotateAngleYProp = 0;
			// Seeds the smoothing in UpdateCameraTransform with a small leftover in the same
			// direction, which then decays to zero instead of stopping at once.
			_rotateAngleYprevious = targetSpeed > 0 ? 0.5f : -0.5f;
		}

		float angleY = cameraCurrentRotation.y - cameraTargetRotation.y;
		float angleYAbs = Mathf.Abs(angleY);

		if (angleYAbs > 10)
		{
			if (angleYAbs > 180)
			{
				targetSpeed = speed;
			} else if (angleY > 0)
			{
				// The yaw sign is the reverse of the pitch one because UpdateCameraTransform
				// negates the horizontal angle before orbiting.
				targetSpeed = speed;
			}
			else
			{
				targetSpeed = -speed;
			}

			while (!InRange(cameraCurrentRotation.y, cameraTargetRotation.y))
			{
				RotateAngleXProp = Mathf.Lerp(RotateAngleXProp, targetSpeed, 0.05f);
				if(Mathf.Abs(targetSpeed) - Mathf.Abs(RotateAngleXProp) < 1.5f)
                {
					RotateAngleXProp = targetSpeed;
                }
				cameraCurrentRotation = Camera.main.transform.localRotation.eulerAngles;
				yield return null;
			}
            RotateAngleXProp = 0;
			_rotateAngleXprevious = targetSpeed > 0 ? 0.5f : -0.5f;
		}

		_rotationToViewPointRoutine = null;
	}

	private IEnumerator RotateToViewPointRoutine2(Vector2 cameraTargetRotation)
	{
		float speed = 3;
		float targetSpeedX = 0;
		float targetSpeedY = 0;
		Vector2 cameraCurrentRotation = Camera.main.transform.localRotation.eulerAngles;

		bool needRotateX = false;
		bool needRotateY = false;

		float angleX = cameraCurrentRotation.x - cameraTargetRotation.x;
		float angleXAbs = Mathf.Abs(angleX);

		if (angleXAbs > 10)
		{
			needRotateY = true;

			if (angleXAbs > 180)
			{
				targetSpeedY = speed;
			}
			else if (angleX > 0)
			{
				targetSpeedY = -speed;
			}
			else
			{
				targetSpeedY = speed;
			}
		}

		float angleY = cameraCurrentRotation.y - cameraTargetRotation.y;
		float angleYAbs = Mathf.Abs(angleY);

		if (angleYAbs > 10)
		{
			needRotateX = true;

			if (angleYAbs > 180)
			{
				targetSpeedX = speed;
			}
			else if (angleY > 0)
			{
				targetSpeedX = speed;
			}
			else
			{
				targetSpeedX = -speed;
			}
		}

		RotateAngleXProp = targetSpeedX;
		RotateAngleYProp = targetSpeedY;

		while (needRotateX || needRotateY)
		{
			cameraCurrentRotation = Camera.main.transform.localRotation.eulerAngles;

			needRotateX = !InRange(cameraCurrentRotation.y, cameraTargetRotation.y);
			needRotateY =!IsCameraUpCorrect() || !InRange(cameraCurrentRotation.x, cameraTargetRotation.x);

			if(needRotateX == false)
			{
				RotateAngleXProp = 0;
				_rotateAngleXprevious = targetSpeedX > 0 ? 0.5f : -0.5f;
			}
			if (needRotateY == false)
			{
				RotateAngleYProp = 0;
				_rotateAngleYprevious = targetSpeedY > 0 ? 0.5f : -0.5f;
			}

			yield return null;
		}

		_rotationToViewPointRoutine = null;
	}

	private bool IsCameraUpCorrect()
	{
		return Vector3.Dot(Camera.main.transform.up, Vector3.up) > 0;
	}

	/// <summary>
	/// Accepts values within 5 degrees either side of the target, so a target of 30 accepts 25
	/// through 35.
	/// </summary>
	private bool InRange(float current, float target)
	{
		float sbrosDeltaGradus = 5;
		float from = target - sbrosDeltaGradus;
		float to = target + sbrosDeltaGradus;
		if (current >= from && current <= to)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// The scale is read from localScale.x and later written to all three axes. The added Rigidbody
	/// has no gravity, and its drag and 2 rad/s angular velocity cap make torque spins slow down
	/// and stay bounded.
	/// </summary>
	private void Start()
	{
        _transform = transform;
		_defaultScale = _transform.localScale.x;
		_currentScale = _defaultScale;
		_rigidbody = gameObject.AddComponent<Rigidbody>();
		_rigidbody.useGravity = false;
		_rigidbody.angularDrag = 1.5f;
		_rigidbody.maxAngularVelocity = 2f;
	}
	private void Update()
	{
    }
	private void FixedUpdate()
	{
    }
	/// <summary>
	/// In AR, horizontal input spins the model by torque when AR rotation is allowed; in simple
	/// mode it does so only when the camera is not set to orbit instead.
	/// </summary>
	private void UpdateTransformByPhysic()
	{
		if (ApplicationBehaviour.Instance.CurrentShowingModelMode == ShowingModelMode.AR && _canRotateInAR)
		{
			_rigidbody.AddTorque(Vector3.up * (RotateAngleXProp * 4));
			return;
		}
		if (_rotateCameraInSimpleMode == false)
		{
			_rigidbody.AddTorque(Vector3.up * (RotateAngleXProp * 4));
		}
	}
	/// <summary>
	/// AR applies the full angle around world up; otherwise both angles are quartered, and vertical
	/// input turns the model, negated, about the camera's right axis.
	/// </summary>
	private void UpdateTransformSimple()
	{
        if(ApplicationBehaviour.Instance.CurrentShowingModelMode == ShowingModelMode.AR) {
            _transform.Rotate(Vector3.up, RotateAngleXProp);
            return;
        }

        _transform.Rotate(Vector3.up, RotateAngleXProp / 4);
		_transform.Rotate(Camera.main.transform.right, (RotateAngleYProp / 4) * -1);
	}
	private void UpdateCameraTransform()
	{
        if(ApplicationBehaviour.Instance.CurrentShowingModelMode == ShowingModelMode.SIMPLE)
        {
            Transform trForRotation = _ovveridedPivot == null ? _transform : _ovveridedPivot;
            // Moves each angle toward its target by Time.deltaTime * 4 of the gap; at 60 fps that
            // is about 6.7%, so going from 0 toward 3 starts at about 0.2 degrees per frame.
            float angleX = Mathf.Lerp(_rotateAngleXprevious, RotateAngleXProp, Time.deltaTime * 4);
            float angleY = Mathf.Lerp(_rotateAngleYprevious, RotateAngleYProp, Time.deltaTime * 4);
            Camera.main.transform.RotateAround(trForRotation.position, Vector3.up, angleX * -1);
            Camera.main.transform.RotateAround(trForRotation.position, Camera.main.transform.right, angleY);
            _rotateAngleXprevious = angleX;
            _rotateAngleYprevious = angleY;
        }
    }
    /// <summary>
    /// Needs two touches. The first call only records their distance; after that, each call moves
    /// the scale by a fixed _scaleSpeed * deltaTime, up when the fingers spread and down when they
    /// pinch, whatever the distance, then clamps it to the min and max.
    /// </summary>
    private void ScaleProcess()
	{
		Touch touch0 = Input.GetTouch(0);
		Touch touch1 = Input.GetTouch(1);

		float touchesDeciatnceNow = (touch0.position - touch1.position).magnitude;

		if (_touchDistanceDuringScale == 0)
		{
			_touchDistanceDuringScale = touchesDeciatnceNow;
		}
		else
		{
			if (touchesDeciatnceNow > _touchDistanceDuringScale)
			{
				_currentScale += _scaleSpeed * Time.deltaTime;
			}
			else if (touchesDeciatnceNow < _touchDistanceDuringScale)
			{
				_currentScale -= _scaleSpeed * Time.deltaTime;
			}

			_touchDistanceDuringScale = touchesDeciatnceNow;

			if (_currentScale < _scaleMin)
			{
				_currentScale = _scaleMin;
			}

			if (_currentScale > _scaleMax)
			{
				_currentScale = _scaleMax;
			}
			_transform.localScale = new Vector3(_currentScale, _currentScale, _currentScale);
		}
	}
	/// <summary>
	/// Horizontal touch movement feeds the X angle and vertical movement the Y angle, both scaled
	/// by frame time and _rotateSpeed and negated.
	/// </summary>
	private void CalculateRotationAngles()
	{
		if (_rotationToViewPointRoutine != null)
		{
			return;
		}

		_rotateAngleX = Input.GetTouch(0).deltaPosition.x * Time.deltaTime * _rotateSpeed * -1;
		_rotateAngleY = Input.GetTouch(0).deltaPosition.y * Time.deltaTime * _rotateSpeed * -1;
	}

    /// <summary>
    /// Vertical input torques about x and horizontal input about y, both negated.
    /// </summary>
    public void OnDeltaUpdate(Vector2 lookDelta) => _rigidbody.AddTorque(new Vector3(-lookDelta.y * verticalSpeed, -lookDelta.x * horizontalSpeed, 0f));

    /// <summary>
    /// The scroll delta is added to the scale directly, then clamped: a scale of 1.9 plus 0.3 with
    /// a max of 2 gives 2.
    /// </summary>
    public void OnScrollUpdate(float scrollDelta) {
        _currentScale += scrollDelta;

        if (_currentScale < _scaleMin) {
            _currentScale = _scaleMin;
        }

        if (_currentScale > _scaleMax) {
            _currentScale = _scaleMax;
        }

        _transform.localScale = new Vector3(_currentScale, _currentScale, _currentScale);
    }
    #endregion
}
