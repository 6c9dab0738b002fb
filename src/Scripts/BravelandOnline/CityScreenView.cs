/*
 * Drags the city camera sideways with one touch. Start computes the camera's allowed x range from
 * the city width and the view's half width. Update retains the first touch that begins and moves
 * the camera by the world distance the finger moved since the last frame. It releases the touch
 * when the touch ends or is cancelled.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace BravelandOnline
{
	public class CityScreenView : MonoBehaviour
	{
		public Vector2 size;
		public float scrollSpeed;
		public float scrollRadius;
		public Camera cityCamera;
		private Vector2 _cameraMin;
		private Vector2 _cameraMax;
		private float _camWidth2;
		private Transform _cameraTransform;
		private PPInputLayer _touchLayer;
		private PPTouchInfo _currentTouch;
		private Vector3 _previousScreenPos;
		
		// Use this for initialization
		void Start()
		{
			_touchLayer = PPInputManager.current.groundLayer;
			_cameraTransform = cityCamera.transform;
			
			float camSize = cityCamera.orthographicSize;
			// Half the view width in world units: orthographic size times aspect.
			_camWidth2 = camSize * cityCamera.aspect;
			_cameraMin.x = -size.x / 2 + _camWidth2;
			// With a width of 2000 and a half width of 400, x is clamped to the range -600 to 600.
			// A city narrower than the view, such as a width of 600, gives a range of 100 to 100,
			// which pins the camera.
			_cameraMax.x = _cameraMin.x + Mathf.Max(2 * _camWidth2, size.x) - 2 * _camWidth2;
			_cameraMax.y = 0;
			_cameraMin.y = 0;
		}

		void AdjustCamera(Vector2 shift) 
		{
			Vector3 p = _cameraTransform.position;
			// Positions are rounded to whole units before clamping; y stays at 0.
			p.x = Mathf.Clamp(Mathf.Round(p.x + shift.x), _cameraMin.x, _cameraMax.x);
			p.y = Mathf.Clamp(Mathf.Round(p.y + shift.y), _cameraMin.y, _cameraMax.y);

			_cameraTransform.position = p;
		}
		// Update is called once per frame
		void Update()
		{
			PPInputManager.current.RefreshTouches();
			if (_currentTouch != null)
			{
				if (_currentTouch.State == PPTouchState.End || _currentTouch.State == PPTouchState.Cancel)
				{
					_currentTouch.Release();
					_currentTouch = null;
				}
				else if (_currentTouch.State == PPTouchState.Move)
				{
					if (!_currentTouch.IsExclusive)
					{
						// The touch claims exclusive input only after moving at least 32 pixels
						// from its origin.
						if ((_currentTouch.ScreenPosition - _currentTouch.ScreenOrigin).sqrMagnitude >= 32 * 32)
						{
							_currentTouch.UpgradeToExclusive();
						}
					}

					// The previous screen point converted to world space, minus the current
					// position, gives the shift that keeps the content under the finger.
					Vector3 v0 = _touchLayer.camera.ScreenToWorldPoint(_previousScreenPos);

					Vector3 delta = v0 - (Vector3)_currentTouch.Position;
					
					_previousScreenPos = _currentTouch.ScreenPosition;
					
					AdjustCamera(delta);
				}
			}
			
			if (_currentTouch == null)
			{
				// Only the first touch in its Begin state is taken; other touches are ignored
				// until it ends.
				foreach (var touch in _touchLayer.Touches)
				{
					if (touch.State == PPTouchState.Begin)
					{
						_currentTouch = touch.Retain();
						_previousScreenPos = touch.ScreenPosition;
						break;
					}
				}
			}
		}
	}
}
