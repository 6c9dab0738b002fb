/*
 * Moves the battle camera between a zoomed-out view (y = 0, the graphics core's original size) and
 * a zoomed-in view whose position and size are captured in OnCoreConfigured. Update compares
 * BattleScene.zoomIn with the last finished state and steps y and orthographic size toward the
 * target at moveSpeed and zoomSpeed per second. While moving the state is None, so the move
 * continues each frame until both reach the target. If the camera already fits maxSize at
 * configuration, it takes that size and disables itself.
 */
using UnityEngine;
using RalteNex;

public class BattleFieldCameraConfiguration : MonoBehaviour, IPPGraphicsCoreConfigurable
{
	public float maxWidth;
	public float maxOffset;
	public float moveSpeed;
	public float zoomSpeed;

	public float iPhoneZoomSize;
	public float iPhoneZoomPosition;

	Transform _t;
	Camera _cam;

	State _currentState;
	float _zoomInPosition;
	float _zoomInSize;


	/// <summary>
	/// Computed once from the original camera size. If that view would be wider than maxWidth, the
	/// size shrinks to fit maxWidth, then is floored. Example: aspect 2, size 300 and maxWidth 1000
	/// give width 1200, so 250. Zero marks the value as not yet computed.
	/// </summary>
	float maxSize
	{
		get
		{
			if (_maxSize == 0f)
			{
				var cam = GetComponent<Camera>();

				_maxSize = AutoSingletonBehaviour<PPGraphicsCore>.current.originalCameraSize;

				var width = 2f * cam.aspect * _maxSize;

				if (!Mathf.Approximately(width, maxWidth) && width > maxWidth)
				{
					_maxSize = 0.5f * maxWidth / cam.aspect;
				}

				_maxSize = Mathf.Floor(_maxSize);
			}

			return _maxSize;
		}
	}

	float _maxSize = 0;

	void Start()
	{
		_t = transform;
		_cam = GetComponent<Camera>();
		_cam.orthographicSize = maxSize;
		_currentState = State.ZoomOut;
	}

	void Update()
	{
		var scene = SingletonBehaviour<BattleScene>.current;

		if (!scene) return;

		var newState = scene.zoomIn ? State.ZoomIn : State.ZoomOut;

		if (newState == _currentState) return;

		bool moveDone = false;
		bool zoomDone = false;

		_currentState = State.None;

		if (newState == State.ZoomIn)
		{
			var pos = _t.position;

			if(pos.y > _zoomInPosition)
				pos.y -= moveSpeed * Time.deltaTime;

			if (pos.y <= _zoomInPosition)
			{
				moveDone = true;
				pos.y = _zoomInPosition;
			}

			_t.position = pos;

			var size = _cam.orthographicSize;

			if(size > _zoomInSize)
				size -= zoomSpeed * Time.deltaTime;

			if (size <= _zoomInSize)
			{
				zoomDone = true;
				size = _zoomInSize;
			}

			_cam.orthographicSize = size;
		}
		else
		{
			var pos = _t.position;

			if(pos.y < 0)
				pos.y += moveSpeed * Time.deltaTime;

			if (pos.y >= 0)
			{
				moveDone = true;
				pos.y = 0;
			}

			_t.position = pos;

			var size = _cam.orthographicSize;

			if(size < AutoSingletonBehaviour<PPGraphicsCore>.current.originalCameraSize)
				size += zoomSpeed * Time.deltaTime;

			if (size >= AutoSingletonBehaviour<PPGraphicsCore>.current.originalCameraSize)
			{
				zoomDone = true;
				size = AutoSingletonBehaviour<PPGraphicsCore>.current.originalCameraSize;
			}

			_cam.orthographicSize = size;
		}

		if (moveDone && zoomDone)
		{
			_currentState = newState;
		}
	}

	void OnDrawGizmos()
	{
		var pos = new Vector3(0f, GetComponent<Camera>().orthographicSize, 0f);
		Gizmos.DrawLine(pos, pos - new Vector3(0f, maxOffset, 0f));
	}

	#region IPPGraphicsCoreConfigurable

	void IPPGraphicsCoreConfigurable.OnCoreConfigured(PPGraphicsCore core)
	{
		var cam = GetComponent<Camera>();

		// The current y and maxSize become the zoom-in target only when the camera is smaller than
		// maxSize.
		if (cam.orthographicSize < maxSize)
		{
			_zoomInPosition = transform.position.y;
			_zoomInSize = maxSize;
		}
		else
		{
			cam.orthographicSize = maxSize;
			this.enabled = false;
		}
	}

	#endregion

	enum State
	{
		None,
		ZoomIn,
		ZoomOut
	}
}
