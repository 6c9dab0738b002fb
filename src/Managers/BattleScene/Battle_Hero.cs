/*
 * Animates the battle hero and shows its speech bubbles. Say queues phrases and starts
 * SayCoroutine only if none is running. The coroutine spawns one bubble at a time above the hero,
 * mapping a local point through the world camera into UI space, and waits until that bubble is
 * destroyed before taking the next. Start creates the clip controller, finds the battle skin and
 * begins idle. Idle schedules a rare animation after rareInterval scaled by a random factor within
 * ±rareDelta, and finished non-idle clips return to idle. SetTap adds or removes a tap button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FTRuntime;
using System;
using RalteNex;

public class BattleHero : MonoBehaviour
{
	[NonSerialized]
	public string skinClassName;
	[NonSerialized]
	public float rareInterval;
	[NonSerialized]
	public float rareDelta;

	private SwfClipController _controller;
	private Skin _skin;

	private float _waitingForRareTime;
	private bool _isIdle;

	private PPButtonBase _button;

	private IEnumerator _sayCoroutine;
	private Queue<Pending> _pendingPhrases;

	private PPSound _messageSound;

	struct Pending
	{
		public bool sound;
		public string id;
	}

	public void Say(string phraseId, bool sound = false)
	{
		if (_pendingPhrases == null)
			_pendingPhrases = new Queue<Pending>();

		_pendingPhrases.Enqueue(new Pending { id = phraseId, sound = sound });

		if (_sayCoroutine == null)
			StartCoroutine(_sayCoroutine = SayCoroutine());
	}

	IEnumerator SayCoroutine()
	{
		while (_pendingPhrases.Count > 0)
		{
			var p = _pendingPhrases.Dequeue();
			var scene = SingletonBehaviour<BattleScene>.current;
			// Anchored at (29, 100) in the hero's local space, then clamped so y stays at most the
			// UI camera's orthographic size minus the bubble height.
			var pos = new Vector3(29f, 100f);

			pos = transform.TransformPoint(pos);
			pos = scene.worldCamera.WorldToScreenPoint(pos);
			pos = scene.uiCamera.ScreenToWorldPoint(pos);
			pos.z = 10f;
			pos.y = Mathf.Min(pos.y, scene.uiCamera.orthographicSize - scene.battleHeroBubblePrototype.visualHeight);
			var bubble = Instantiate(scene.battleHeroBubblePrototype, pos, Quaternion.identity);

			//Si empieza con un ! es un emoticono

			if (p.id[0] == '!')
			{
				// The id after '!' must match an animation name in Emoticons. On a match the sound
				// flag is cleared, so the generic message sound below is skipped.
				var idEmoticon = p.id.Remove(0, 1);
				var clipEmoticons = CreatureSwf.Find("Emoticons");

				foreach (var clip in clipEmoticons.animations)
				{
					if (clip.name.Equals(idEmoticon))
					{
						bubble.emoticonMessageObject.SetActive(true);
						bubble.textMessageObject.SetActive(false);
						bubble.clipController.clip.clip = clip.asset;
						bubble.clipController.Play(true);
						if (p.sound)
						{
							p.sound = false;
							StartCoroutine(bubble.PlayBubbleSound(idEmoticon));
						}
					}
				}
			}
			else
			{
				// Text after '#' is shown raw and wrapped to a width of 240; other ids are
				// localization keys.
				if (p.id[0] == '#') //Si empieza por '#', entonces es un mensaje de texto a mostrar tal cual.
				{
					bubble.text.text = p.id.Remove(0, 1);
					Utilities.DivideTextWidth(bubble.text, 240);
				}
				else
				{
					bubble.text.SetLocalizedText(p.id, 18);
				}
			}

			// For a mirrored hero the bubble is mirrored too, and its text is flipped again so it
			// reads normally.
			if (transform.lossyScale.x < 0)
			{
				bubble.transform.localScale = new Vector3(-1f, 1f, 1f);
				bubble.text.transform.localScale = new Vector3(-1f, 1f, 1f);
			}

			if (p.sound)
			{
				PPSoundManager.current.PlaySound(_messageSound);
			}

			// The next phrase waits until this bubble is destroyed.
			while (bubble)
			{
				yield return null;
			}
		}

		// Cleared so the next Say starts a new coroutine.
		_sayCoroutine = null;
	}

	void Start()
	{
		_isIdle = false;
		if (_controller == null)
		{
			_controller = gameObject.AddComponent<SwfClipController>();
			_controller.autoPlay = false;
			_controller.loopMode = SwfClipController.LoopModes.Once;
			// Only clips other than idle lead back to idle when they stop.
			_controller.OnStopPlayingEvent += clip =>
			{
				if (!_isIdle)
				{
					SetIdleAnimation();
				}
			};
		}

		_skin = Skin.Find("battle", skinClassName);
		SetIdleAnimation();

		_messageSound = PPSoundManager.current.RequestSound("ui_battlechat_message");
	}


	void Update()
	{
		if (_waitingForRareTime > 0f)
		{
			_waitingForRareTime -= Time.deltaTime;
			if (_waitingForRareTime <= 0f)
			{
				_waitingForRareTime = 0f;
				SetRareAnimation();
			}
		}
	}

	void OnDestroy()
	{
		PPSoundManager.current.ReleaseSound(_messageSound);
	}

	public void SetUsingSpellAnimation()
	{
		if (_controller == null || _skin == null)
			return;

		_isIdle = false;
		_controller.clip.clip = _skin.castSpellAnimation;
		_controller.Play(true);

	}

	public void SetRareAnimation()
	{
		// If a clip is still playing nothing happens, and the rare timer is not rescheduled.
		if (_controller == null || _skin == null || _controller.isPlaying)
			return;

		_isIdle = false;
		_controller.clip.clip = _skin.rareAnimation;
		_controller.Play(true);
	}


	public void SetIdleAnimation()
	{
		if (_controller == null || _skin == null || _isIdle)
			return;

		_isIdle = true;

		_controller.clip.clip = _skin.idleAnimation;
		_controller.Play(true);
		// rareInterval 10 with rareDelta 0.2 gives a wait between 8 and 12 s.
		_waitingForRareTime = UnityEngine.Random.Range(1f - rareDelta, 1f + rareDelta) * rareInterval;
	}

	public void SetTap(Action<PPButtonBase> action)
	{
		if (action != null)
		{
			if (!_button)
			{
				_button = gameObject.AddComponent<PPButton>();
				_button.TouchArea = new Rect(-60f, -6f, 85f, 128f);
			}
			_button.Tap = action;
		}
		else if (_button)
		{
			// null removes the button. After destruction, _button tests false, so a later SetTap
			// adds a new one.
			Destroy(_button);
		}
	}
}
