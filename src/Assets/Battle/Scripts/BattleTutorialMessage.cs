/*
 * Shows a tutorial text bubble that fades in once textures finish loading and fades out on Close
 * before destroying itself. _state tracks its lifecycle: 0 not started, 1 fading in, 2 fully
 * shown, 3 closing. Close picks one of three paths from the state: destroy at once, interrupt the
 * fade-in, or fade out normally. WaitTutorial returns a tutorial step that waits until the bubble
 * is visible, counts its time down and then closes the bubble; a new touch cuts the wait short.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PPTech;
using PPTech.Gui;
using RalteNex;

public class BattleTutorialMessage : MonoBehaviour
{
	const float AppearTime = 0.3f;

	public PPOpacityController opacityController;
	[System.NonSerialized]
	public string text;
	[SerializeField]
	protected PPTextMesh textMesh;
	public bool isVisible { get; private set; }

	int _state;

	void Start()
	{
		// If Close ran before Start, the state is already 3 and destruction is queued, so the
		// fade-in is never begun.
		if (_state == 3)
			return;
		// Text is wrapped with a limit of 28, and the bubble starts fully transparent.
		textMesh.text = PPText.WrapRich(text, 28);
		opacityController.opacity = 0f;
		StartCoroutine("AppearCoroutine");
	}

	public void Close()
	{
		if (_state == 3)
			return;
		if (_state == 0) {
			_state = 3;
			Destroy(gameObject);
		} else {
			if (_state == 1)
				StopCoroutine("AppearCoroutine");
			_state = 3;
			StartCoroutine("DisappearCoroutine");
		}
	}

	public BattleTutorialState WaitTutorial(float time)
	{
		return new WaitState(this, time);
	}

	IEnumerator AppearCoroutine()
	{
		_state = 1;
		// Waiting for textures ends early if Close moved the state on. Each frame then adds
		// deltaTime/0.3, so full opacity takes about 0.3 s.
		while (PPTextureManager.current.isLoading && _state == 1)
			yield return null;
		while (opacityController.opacity < 1f) {
			yield return null;
			opacityController.opacity += Time.deltaTime / AppearTime;
		}
		isVisible = true;
		_state = 2;
	}

	IEnumerator DisappearCoroutine()
	{
		isVisible = false;
		while (opacityController.opacity > 0f) {
			yield return null;
			opacityController.opacity -= Time.deltaTime / AppearTime;
		}
		Destroy(gameObject);
	}

	private class WaitState : BattleTutorialState
	{
		BattleTutorialMessage _msg;
		bool _checkTouches;
		float _timeLeft;

		public WaitState(BattleTutorialMessage msg, float time)
		{
			_msg = msg;
			_timeLeft = time;
		}

		public override bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done)
		{
			return ProcessDecisionPhase(out done);
		}

		public override bool ProcessDecisionPhase(BattleScene scene, BattleTutorialDecisionPhase phase, ref BattlePlayerDecision decision, out bool done)
		{
			return ProcessDecisionPhase(out done);
		}

		bool ProcessDecisionPhase(out bool done)
		{
			// The first call only arms touch checking, so a touch beginning on the frame the step
			// starts is not taken as a skip. Later calls cancel the first new touch found, zero
			// the timer and return true for this frame.
			if (_checkTouches) {
				var list = PPInputManager.current.layers;
				for (var i = list.Count - 1; i >= 0; i--) {
					var layer = list[i];
					for (var j = layer.Touches.Count - 1; j >= 0; j--) {
						var touch = layer.Touches[j];
						if (touch.State == PPTouchState.Begin) {
							touch.Cancel();
							_timeLeft = 0;
							done = false;
							return true;
						}
					}
				}
			} else {
				_checkTouches = true;
			}
			// The countdown only starts once the fade-in has finished; until then every call
			// returns true without using time.
			while (!_msg.isVisible) {
				done = false;
				return true;
			}
			_timeLeft -= Time.deltaTime;
			// When time runs out, done is reported and the bubble fades out. Returning false with
			// done set lets BattleTutorial move to its next step.
			if (_timeLeft <= 0) {
				done = true;
				_msg.Close();
				return false;
			} else {
				done = false;
				return true;
			}
		}
	}
}
