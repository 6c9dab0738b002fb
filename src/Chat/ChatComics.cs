/*
 * A text-only chat panel. Every Speak call, whatever its icon or side, shows a plain text message
 * in a single text-only message object. Its flow matches Chat: wait for loading, fade in over 0.25
 * s on first use, type the text, then wait for a touch or a timeout. Close fades out over 0.22 s
 * and destroys the panel. There is no skipChats handling and no background unroll.
 */
using System.Collections;
using UnityEngine;
using RalteNex;

public class ChatComics : ChatBase {

	public ChatMessageEmpty chatMessagePrototype;
	public PPOpacityController opacityController;
	public float startOffset;
	public PPSprite background;
	public float typeSpeed = 5;

	private PPInputLayer _layer;
	private float _shiftY;
	private bool _isOpened;
	private ChatMessageBase _currentMessage;

	void Awake() {
		_layer = GetComponent<TouchLayerArea>().Layer;
		_shiftY = startOffset;
		Camera camera = null;
		// Shifts the panel down by the chosen camera's orthographic size minus the original size,
		// as in Chat.
		foreach (var candidate in Camera.allCameras)
			if ((candidate.cullingMask & (1 << gameObject.layer)) != 0) {
				camera = candidate;
				break;
			}
		if (camera != null)
			_shiftY -= (camera.orthographicSize - AutoSingletonBehaviour<PPGraphicsCore>.current.originalCameraSize);
		transform.Translate(0, _shiftY, 0);
		opacityController.opacity = 0;
	}

	ChatMessageBase BuildMessage(string message) {
		Vector3 position = transform.position;
		position.z--;
		var m = (ChatMessageEmpty)Instantiate(chatMessagePrototype, position, Quaternion.identity);
		m.transform.parent = transform;
		m.opacityController.opacityController = opacityController;
		m.Configure(message);
		return m;
	}

	/// <summary>
	/// The icon and side are discarded.
	/// </summary>
	public override YieldInstruction SpeakLeft(string icon, string text, float wait = 0) {
		return SpeakEmpty(text, wait);
	}

	public override YieldInstruction SpeakRight(string icon, string text, float wait = 0) {
		return SpeakEmpty(text, wait);
	}

	public override YieldInstruction SpeakEmpty(string text, float wait = 0) {
		return SpeakAndWait(text, wait);
	}

	public override YieldInstruction Close() {
		if (!_isOpened) {
			Destroy(gameObject);
			return null;
		}
		return StartCoroutine(CloseCoroutine());
	}

	/// <summary>
	/// Only text-only messages are ever built here, and they accept an empty portrait. So after the
	/// first speech, every later speech reuses the same object and only replaces its text.
	/// </summary>
	YieldInstruction SpeakAndWait(string message, float wait) {
		ChatMessageBase m = null;
		if (_currentMessage != null) {
			if (_currentMessage.CanReuse(string.Empty, false)) {
				m = _currentMessage;
				m.Reuse(message);
			} else
				_currentMessage.transform.Translate(0, 0, 1);
		}
		if (m == null)
			m = BuildMessage(message);
		return StartCoroutine(WaitCoroutine(m, wait));
	}

	IEnumerator CloseCoroutine() {
		var time = 0f;
		while (time < 0.22f) {
			var t = time / 0.22f;
			opacityController.opacity = Mathf.Lerp(1, 0, t);
			yield return null;
			time += Time.deltaTime;
		}
		opacityController.opacity = 0;
		Destroy(gameObject);
	}
	
	IEnumerator WaitCoroutine(ChatMessageBase msg, float seconds) {
		// At least one frame passes before the loading check.
		yield return null;
		// wait for loading textures and sounds to finish
		while (GlobalSingleton<PPTextureManager>.current.isLoading || GlobalSingleton<PPSoundManager>.current.isLoading)
			yield return null;

		// open chat
		if (!_isOpened) {
			_isOpened = true;
			var time = 0f;
			while (time < 0.25f) {
				var t = time / 0.25f;
				opacityController.opacity = Mathf.Lerp(0, 1, t);
				yield return null;
				time += Time.deltaTime;
			}
			opacityController.opacity = 1;
		}

		// show message
		if (!ReferenceEquals(msg, _currentMessage)) {
			var hideOld = _currentMessage != null;
			var time = 0f;
			while (time < 0.2f) {
				var t = time / 0.2f;
				msg.opacityController.opacity = Mathf.Lerp(0, 1, t);
				if (hideOld)
					_currentMessage.opacityController.opacity = Mathf.Lerp(1, 0, t);
				yield return null;
				time += Time.deltaTime;
			}
			msg.opacityController.opacity = 1;
			if (_currentMessage != null) {
				_currentMessage.opacityController.opacity = 0;
				Destroy(_currentMessage.gameObject);
			}
		}
		_currentMessage = msg;
		yield return StartCoroutine(msg.TypeText(_layer, typeSpeed));
		msg.ShowFastForward();

		// wait for input
		while (true) {
			foreach (var t in _layer.Touches)
				if (t.State == PPTouchState.Begin) {
					yield return null;
					yield break;
				}
			yield return null;

			// wait for timeout
			if (seconds > 0) {
				seconds -= Time.deltaTime;
				if (seconds <= 0)
					break;
			}
		}
	}

}
