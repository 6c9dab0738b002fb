/*
 * Runs a dialogue panel as a chain of coroutines. Callers start a speech or a question, yield on
 * the returned instruction, then make the next call. Each speech either reuses the current message
 * object (same portrait and side) or instantiates a new one from a prototype, parented to the
 * panel. The first shown message waits for textures and sounds to load, then plays the opening: a
 * fade and scale, then the background unrolls between the two rolls. Messages cross-fade over 0.2
 * s, type out their text, and wait for a touch or a timeout.
 */
using System.Collections;
using UnityEngine;
using RalteNex;

public class Chat : ChatBase {

	/// <summary>
	/// Static, so it is shared by every panel. When set, speeches skip the opening, fades, typing
	/// and input waits, and CloseCoroutine destroys the panel at once. Questions still open, fade
	/// and wait for a tap.
	/// </summary>
	public static bool skipChats;

	public ChatMessage chatMessagePrototype;
	public ChatMessageEmpty chatMessageEmptyPrototype;
	public ChatMessageQuestion chatMessageQuestionPrototype;
	public PPOpacityController opacityController;
	public float startOffset;
	public float rollStartOffset;
	public int extraCrop;
	public PPCroppedSprite background;
	public Transform leftRoll, rightRoll;
	public float typeSpeed = 5;

	private PPInputLayer _layer;
	private float _shiftY;
	private bool _isOpened;
	private ChatMessageBase _currentMessage;

	/// <summary>
	/// Index into the answers array exactly as the caller passed it, even for shuffled questions.
	/// It is updated only after a button is tapped.
	/// </summary>
	public int lastAnswer { get; private set; }

	void Awake() {
		// Touches read from this layer skip typing and advance messages.
		_layer = GetComponent<TouchLayerArea>().Layer;
		_shiftY = startOffset;
		Camera camera = null;
		// Uses the first camera that renders this object's layer. The panel is shifted down by
		// however much that camera's orthographic size exceeds the original. Example: startOffset
		// 2, size 6, original 5 gives a shift of 1.
		foreach (var candidate in Camera.allCameras)
			if ((candidate.cullingMask & (1 << gameObject.layer)) != 0) {
				camera = candidate;
				break;
			}
		if (camera != null)
			_shiftY -= (camera.orthographicSize - AutoSingletonBehaviour<PPGraphicsCore>.current.originalCameraSize);
		transform.Translate(0, _shiftY, 0);
		opacityController.opacity = 0;
		var lp = leftRoll.localPosition;
		var rp = rightRoll.localPosition;
		// Crops the background to the strip between the rolls' start positions, plus extraCrop.
		// Example: left roll at x -100, rollStartOffset 20, extraCrop 4 gives crop.left 84. The
		// rolls are then placed at -20 and +20, and OpenChatCoroutine reverses both.
		background.crop.left = Mathf.FloorToInt(-lp.x - rollStartOffset) + extraCrop;
		background.crop.right = Mathf.FloorToInt(rp.x - rollStartOffset) + extraCrop;
		background.Preload();
		lp.x = -rollStartOffset;
		rp.x = rollStartOffset;
		leftRoll.localPosition = lp;
		rightRoll.localPosition = rp;
	}

	/// <summary>
	/// A null or empty portrait selects the text-only prototype; otherwise a portrait bubble is
	/// built for the given side. The message sits one z unit below the panel.
	/// </summary>
	ChatMessageBase BuildMessage(string portrait, string message, bool left) {
		Vector3 position = transform.position;
		position.z--;
		if (string.IsNullOrEmpty(portrait)) {
			var m = (ChatMessageEmpty)Instantiate(chatMessageEmptyPrototype, position, Quaternion.identity);
			m.transform.parent = transform;
			m.opacityController.opacityController = opacityController;
			m.Configure(message);
			return m;
		} else {
			var m = (ChatMessage)Instantiate(chatMessagePrototype, position, Quaternion.identity);
			m.transform.parent = transform;
			m.opacityController.opacityController = opacityController;
			m.Configure(message, portrait, left);
			return m;
		}
	}

	/// <summary>
	/// Same as Question but the buttons appear in random order; lastAnswer still refers to the
	/// original answer positions.
	/// </summary>
	public YieldInstruction QuestionShuffle(string question, params string[] answers) {
		// The outgoing message is pushed one z unit up, so it is at a different depth from the new
		// one during the cross-fade.
		if (_currentMessage != null)
			_currentMessage.transform.Translate(0, 0, 1);
		Vector3 position = transform.position;
		position.z--;
		var m = (ChatMessageQuestion)Instantiate(chatMessageQuestionPrototype, position, Quaternion.identity);
		m.transform.parent = transform;
		m.opacityController.opacityController = opacityController;
		m.Configure(question, true, answers);
		return StartCoroutine(QuestionCoroutine(m));
	}

	public YieldInstruction Question(string question, params string[] answers) {
		if (_currentMessage != null)
			_currentMessage.transform.Translate(0, 0, 1);
		Vector3 position = transform.position;
		position.z--;
		var m = (ChatMessageQuestion)Instantiate(chatMessageQuestionPrototype, position, Quaternion.identity);
		m.transform.parent = transform;
		m.opacityController.opacityController = opacityController;
		m.Configure(question, false, answers);
		return StartCoroutine(QuestionCoroutine(m));
	}

	public override YieldInstruction SpeakLeft(string icon, string text, float wait = 0) {
		return SpeakAndWait(icon, text, true, wait);
	}

	public override YieldInstruction SpeakRight(string icon, string text, float wait = 0) {
		return SpeakAndWait(icon, text, false, wait);
	}

	/// <summary>
	/// The empty portrait makes BuildMessage choose the text-only message and makes only text-only
	/// messages reusable.
	/// </summary>
	public override YieldInstruction SpeakEmpty(string text, float wait = 0) {
		return SpeakAndWait(string.Empty, text, false, wait);
	}

	/// <summary>
	/// If no opening has run, there is nothing to fade. This is always the case when skipChats
	/// handled every speech, because skipChats never sets _isOpened. The panel is destroyed at once
	/// and null is returned.
	/// </summary>
	public override YieldInstruction Close() {
		if (!_isOpened) {
			Destroy(gameObject);
			return null;
		}
		return StartCoroutine(CloseCoroutine());
	}

	/// <summary>
	/// Reuse only swaps the text of the visible bubble, and it happens immediately, before the
	/// coroutine's loading wait. Otherwise the old message is pushed back and a new one is faded in
	/// by WaitCoroutine.
	/// </summary>
	YieldInstruction SpeakAndWait(string portrait, string message, bool left, float wait) {
		ChatMessageBase m = null;
		if (_currentMessage != null) {
			if (_currentMessage.CanReuse(portrait, left)) {
				m = _currentMessage;
				m.Reuse(message);
			} else
				_currentMessage.transform.Translate(0, 0, 1);
		}
		if (m == null)
			m = BuildMessage(portrait, message, left);
		return StartCoroutine(WaitCoroutine(m, wait));
	}

	/// <summary>
	/// Fades the panel out over 0.22 s while easing its scale from 1 to 0.88, then destroys it
	/// along with its messages.
	/// </summary>
	IEnumerator CloseCoroutine() {
		if (skipChats) {
			Destroy(gameObject);
			yield break;
		}
		var tr = transform;
		var time = 0f;
		while (time < 0.22f) {
			var t = time / 0.22f;
			opacityController.opacity = Mathf.Lerp(1, 0, t);
			var s = Easings.easeInOutQuad(1, .88f, t);
			tr.localScale = new Vector3(s, s, 1);
			yield return null;
			time += Time.deltaTime;
		}
		opacityController.opacity = 0;
		Destroy(gameObject);
	}

	/// <summary>
	/// The do-while always yields at least one frame before checking whether loading is done.
	/// </summary>
	IEnumerator WaitCoroutine(ChatMessageBase msg, float seconds) {
		// wait for loading textures and sounds to finish
		do yield return null;
		while (GlobalSingleton<PPTextureManager>.current.isLoading || GlobalSingleton<PPSoundManager>.current.isLoading);

		// open chat
		if (!_isOpened && !skipChats) {
			_isOpened = true;
			yield return StartCoroutine(OpenChatCoroutine());
		}
		// The message is left invisible. A different previous message is destroyed so only one
		// stays alive.
		if (skipChats) {
			if (msg != _currentMessage && _currentMessage != null)
				Destroy(_currentMessage.gameObject);
			msg.opacityController.opacity = 0;
			_currentMessage = msg;
			yield break;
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
		// A touch during typing reveals the full text at once; the fast-forward marker appears
		// after that.
		yield return StartCoroutine(msg.TypeText(_layer, typeSpeed));
		msg.ShowFastForward();

		// wait for input
		while (true) {
			// A touch that begins ends the wait, though the coroutine still yields one more frame
			// before finishing.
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

	/// <summary>
	/// Unlike WaitCoroutine, this ignores skipChats. The old message fades from its current
	/// opacity, which is 0 if it was shown under skipChats.
	/// </summary>
	IEnumerator QuestionCoroutine(ChatMessageQuestion msg) {
		// wait for loading textures and sounds to finish
		do yield return null;
		while (GlobalSingleton<PPTextureManager>.current.isLoading || GlobalSingleton<PPSoundManager>.current.isLoading);

		// open chat
		if (!_isOpened) {
			_isOpened = true;
			yield return StartCoroutine(OpenChatCoroutine());
		}

		// show message
		var hideOld = _currentMessage != null;
		var fromOpacity = hideOld ? _currentMessage.opacityController.opacity : 0;
		var time = 0f;
		while (time < 0.2f) {
			var t = time / 0.2f;
			msg.opacityController.opacity = Mathf.Lerp(0, 1, t);
			if (hideOld)
				_currentMessage.opacityController.opacity = Mathf.Lerp(fromOpacity, 0, t);
			yield return null;
			time += Time.deltaTime;
		}
		msg.opacityController.opacity = 1;
		// A question is always a new object, so the previous message is always destroyed here.
		if (_currentMessage != null) {
			_currentMessage.opacityController.opacity = 0;
			Destroy(_currentMessage.gameObject);
		}
		_currentMessage = msg;

		// wait for input
		while (msg.selectedIndex < 0)
			yield return null;
		// Polling ends at the first tap; ChatMessageQuestion ignores later taps.
		lastAnswer = msg.selectedIndex;
	}

	/// <summary>
	/// Phase one fades the panel in over 0.35 s and scales it from 0.9 to 1. Phase two spends 0.6 s
	/// easing the crops back to extraCrop and moving each roll outward by its crop minus extraCrop.
	/// Example: crop.left 84 and extraCrop 4 move the left roll 80 units, from -20 back to -100.
	/// </summary>
	IEnumerator OpenChatCoroutine() {
		var tr = transform;
		var time = 0f;
		while (time < 0.35f) {
			var t = time / 0.35f;
			opacityController.opacity = Mathf.Lerp(0, 1, t);
			var s = Easings.easeInOutQuad(.9f, 1, t);
			tr.localScale = new Vector3(s, s, 1);
			yield return null;
			time += Time.deltaTime;
		}
		tr.localScale = Vector3.one;
		opacityController.opacity = 1;

		int startLeftCrop = background.crop.left, startRightCrop = background.crop.right;
		var startLeftPos = leftRoll.localPosition;
		var startRightPos = rightRoll.localPosition;
		var endLeftPos = startLeftPos;
		endLeftPos.x -= startLeftCrop - extraCrop;
		var endRightPos = startRightPos;
		endRightPos.x += startRightCrop - extraCrop;
		time = 0;
		while (time < 0.6f) {
			var t = Easings.easeInOutQuad(0, 1, time / 0.6f);
			background.crop.left = PPUtilities.LerpInt(startLeftCrop, extraCrop, t);
			background.crop.right = PPUtilities.LerpInt(startRightCrop, extraCrop, t);
			background.UpdateCrop();
			leftRoll.localPosition = Vector3.Lerp(startLeftPos, endLeftPos, t);
			rightRoll.localPosition = Vector3.Lerp(startRightPos, endRightPos, t);
			yield return null;
			time += Time.deltaTime;
		}
		// Zeroing the crops at the end also removes the extraCrop margin.
		background.crop.left = 0;
		background.crop.right = 0;
		background.UpdateCrop();
		leftRoll.localPosition = endLeftPos;
		rightRoll.localPosition = endRightPos;
	}
	
}
