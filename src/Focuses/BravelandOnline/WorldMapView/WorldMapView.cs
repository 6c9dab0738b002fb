/*
 * Drives an orthographic world-map camera: it clamps the camera inside a rectangle derived from
 * size and the view extents, pans it by dragging a single touch, glides it to a target along an
 * eased path, and shakes it sideways. Start computes the bounds and has to run before the other
 * methods move the camera. Update polls input, keeps one retained touch and advances any pending
 * glide. Drags, glides and limit changes all go through AdjustCamera, which rounds and clamps and,
 * while a shake runs, moves the shake origin instead so the shake continues around the new point.
 */
using System.Collections;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	public class WorldMapView : SingletonBehaviour<WorldMapView>
	{
		public Vector2 size;
		public float scrollSpeed;
		public float scrollRadius;
		public Camera worldCamera;
		public bool limitVisibleArea = true;
		public float nodeVisibleRadius = 4000f;

		Vector2 _cameraMin;
		Vector2 _cameraMax;
		float _camWidth2;
		Transform _cameraTransform;
		PPInputLayer _touchLayer;

		PPTouchInfo _currentTouch;
		Vector3 _previousScreenPos;
		bool _started;

		bool _move;
		Vector2 _moveDirection;
		float _moveDistance;
		float _movedDistance;
		float _movePrevious;
		
		Vector3 _shakeOrigin;
		IEnumerator _shakeCoroutine;
		
		WorldMap _map;

		#region Public
		public void Focus(Vector2 point)
		{
			_move = false;
			AdjustCamera(point - (Vector2)_cameraTransform.position);
		}

		public void MoveTo(UnityEngine.Vector2 point, bool force)
		{
			// A drag in progress blocks the glide unless force is set, in which case the touch is
			// released first.
			if (_currentTouch != null) {
				if (!force)
					return;
				_currentTouch.Release();
				_currentTouch = null;
			}
			
			point.x = Mathf.Clamp(point.x, _cameraMin.x, _cameraMax.x);
			point.y = Mathf.Clamp(point.y, _cameraMin.y, _cameraMax.y);
			_moveDistance = (point - (Vector2)_cameraTransform.position).Normalize(out _moveDirection);
			// A zero-length move is skipped, which keeps DoMove from dividing by a zero distance.
			if (_moveDistance > Mathf.Epsilon) {
				_movedDistance = 0f;
				_movePrevious = 0f;
				_move = true;
			}
		}
		
		public float GetZForY(float y)
		{
			// Gives 50 at y = 0 and 40 at y = -size.y; Mathf.Lerp clamps its factor, so y values
			// outside that range stay at 50 or 40.
			return Mathf.Lerp(50f, 40f, -y / this.size.y);
		}
		#endregion

		#region Private
		public void Start()
		{
			// Start is public, so this flag keeps a call made from elsewhere and Unity's own call
			// from running the setup twice.
			if (_started)
				return;
			_started = true;
			
			_map = WorldMap.current;
			
			Vector3 center = transform.position;

			_touchLayer = GlobalSingleton<PPInputManager>.current.groundLayer;
			_cameraTransform = worldCamera.transform;
			float camHeight2 = worldCamera.orthographicSize;
			_camWidth2 = camHeight2 * worldCamera.aspect;

			_cameraMin.x = center.x + _camWidth2;
			// The right bound is the left bound plus the visible width minus one full camera
			// width; for example half-width 5, size.x 100 and radius 4000 give a width of 100, so
			// the camera centre ranges over 90 units.
			_cameraMax.x = limitVisibleArea
				? _cameraMin.x + Mathf.Max(2f * _camWidth2, Mathf.Min(size.x, nodeVisibleRadius)) - 2f * _camWidth2
				: _cameraMin.x + Mathf.Max(2f * _camWidth2, size.x) - 2f * _camWidth2;
			// The map extends downward from the centre, so the top bound is set first and the
			// bottom bound is derived from it.
			_cameraMax.y = center.y - camHeight2;
			_cameraMin.y = _cameraMax.y - size.y + 2 * camHeight2;
		}
		
		void AdjustCamera(Vector2 shift, bool snap = true)
		{
			// During a shake the shifted base is the shake origin, not the current jittered
			// position.
			Vector3 basePosition = _shakeCoroutine != null ? _shakeOrigin : _cameraTransform.position;
			basePosition.x = Mathf.Clamp(snap ? Mathf.Round(basePosition.x + shift.x) : basePosition.x + shift.x,
				_cameraMin.x, _cameraMax.x);
			basePosition.y  = Mathf.Clamp(snap ? Mathf.Round(basePosition.y + shift.y) : basePosition.x + shift.y,
				_cameraMin.y, _cameraMax.y);
			
			if (_shakeCoroutine != null)
				_shakeOrigin = basePosition;
			else
				_cameraTransform.position = basePosition;
		}

		void Update()
		{
			GlobalSingleton<PPInputManager>.current.RefreshTouches();
			
			if (_currentTouch != null) {
				if(!_map.mapViewEnabled || _currentTouch.State == PPTouchState.End || _currentTouch.State == PPTouchState.Cancel) {
					_currentTouch.Release();
					_currentTouch = null;
				}
				else if(_currentTouch.State == PPTouchState.Move) {
					// 1024 is 32 pixels squared, so the touch becomes exclusive once it has
					// travelled 32 pixels from where it started.
					if(!_currentTouch.IsExclusive && (_currentTouch.ScreenPosition - _currentTouch.ScreenOrigin).sqrMagnitude >= 1024f) {
						_currentTouch.UpgradeToExclusive();
					}
					Vector3 shift = _touchLayer.camera.ScreenToWorldPoint(_previousScreenPos) - (Vector3)_currentTouch.Position;

					_previousScreenPos = _currentTouch.ScreenPosition;
					AdjustCamera(shift);
				}
			}
			
			// Only the first touch in the Begin state is taken, and grabbing it cancels any glide.
			if (_map.mapViewEnabled && _currentTouch == null) {
				foreach (PPTouchInfo info in _touchLayer.Touches) {
					if (info.State == PPTouchState.Begin) {
						_currentTouch = info.Retain();
						_move = false;
						_previousScreenPos = info.ScreenPosition;
						break;
					}
				}
			}
			
			if(_move)
				DoMove();
		}
		#endregion

		void DoMove()
		{
			// Progress advances at 120 units per second before easing, so a 240-unit move takes
			// two seconds.
			_movedDistance += Time.deltaTime * 120f;
			if (_movedDistance >= _moveDistance) {
				_movedDistance = _moveDistance;
				_move = false;
			}
			
			float current = Easings.easeInOutCubic(0f, _moveDistance, _movedDistance / _moveDistance);
			// AdjustCamera shifts relative to the current position, so only the eased distance
			// gained since the last frame is applied.
			float shift = current - _movePrevious;
			
			_movePrevious = current;
			AdjustCamera(shift * _moveDirection);
		}

		public void SetLimit(float maxX)
		{
			if (!limitVisibleArea)
				return;
			
			// The limit only widens; for example maxX 500 with radius 4000 and size.x 3000 gives a
			// width of 3000.
			float width = Mathf.Max(2f * _camWidth2, Mathf.Min(size.x, maxX + nodeVisibleRadius));
			float newMax = _cameraMin.x + width - 2f * _camWidth2;
			if (newMax > _cameraMax.x) {
				_cameraMax.x = newMax;
				AdjustCamera(Vector2.zero);
			}
		}

		IEnumerator ShakeCoroutine(float intensity, float intensityDecay)
		{
			_shakeOrigin = _cameraTransform.position;
			var pos = _shakeOrigin;
			var x = 0f;
			var time = 0f;
			
			while (intensity > 0f) {
				// Sin(25πt) gives 12.5 oscillations per second, and the amplitude falls linearly
				// by intensityDecay per second; only x moves.
				x = intensity * Mathf.Sin(25f * Mathf.PI * time);
				pos.x = Mathf.Clamp(_shakeOrigin.x + x, _cameraMin.x, _cameraMax.x);
				_cameraTransform.position = pos;
				intensity -= Time.deltaTime * intensityDecay;
				time += Time.deltaTime;
				yield return null;
			}
			_cameraTransform.position = _shakeOrigin;
			_shakeCoroutine = null;
		}

		public void Shake(float intensity, float intensityDecay)
		{
			StopShake();
			// The field is set before the coroutine starts so StopShake can find and stop it.
			StartCoroutine(_shakeCoroutine = ShakeCoroutine(intensity, intensityDecay));
		}

		public void StopShake()
		{
			if (_shakeCoroutine != null) {
				StopCoroutine(_shakeCoroutine);
				_shakeCoroutine = null;
				_cameraTransform.position = _shakeOrigin;
			}
		}

		public bool isNodeVisible(Node node)
		{
			const float xTreshold = 100f;
			// Only x is checked, against the camera's horizontal span widened by 100 units on each
			// side.
			float dist = _cameraTransform.position.x - _camWidth2 - xTreshold;
			float farthest = _cameraTransform.position.x + _camWidth2 + xTreshold;
			if(node.transform.position.x < dist || node.transform.position.x > farthest)
				return false;
			return true;
		}
	}
}
