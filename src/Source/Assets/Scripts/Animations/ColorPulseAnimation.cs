/*
 * Pulses a sprite's color toward pulseColor and back over time seconds. It then restores the
 * original color and exposes finishEvent as currentEvent before reporting finished.
 */
using UnityEngine;
using System.Collections;

public class ColorPulseAnimation : AnimationBase
{
	public PPSprite sprite;
	public Color pulseColor = Color.white;
	public float time;
	public string finishEvent = "apply";

	bool _isFinished;
	string _currentEvent;
	bool _isPlaying;

	Color _originalColor;
	
	public override string currentEvent
	{
		get
		{
			return _currentEvent;
		}
	}

	public override bool isFinished
	{
		get
		{
			return _isFinished;
		}
	}

	public override void Play()
	{
		_isFinished = false;
		_currentEvent = null;
		if (_isPlaying)
		{
			Stop();
		}
		StartCoroutine("Animate");
	}

	public override void Stop()
	{
		if (!_isPlaying)
		{
			return;
		}
		StopCoroutine("Animate");
		_isPlaying = false;

		sprite.color = _originalColor;
	}

	/// <summary>
	/// Leaving a sequence stops the pulse and restores the sprite's color.
	/// </summary>
	public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
	{
		Stop();
	}

	IEnumerator Animate()
	{
		_isPlaying = true;
		
		_originalColor = sprite.color;
		HSBColor from = HSBColor.FromColor(_originalColor);
		HSBColor to = HSBColor.FromColor(pulseColor);

		// Each half lasts time/2, and the Lerp weight t*2/time falls from 1 to 0 in each half. The
		// first half moves from the original color toward pulseColor; the second half moves back.
		// With time 0, neither loop runs.
		float t = time * 0.5f;
		while (t > 0)
		{
			sprite.color = HSBColor.Lerp(to, from, t * 2 / time).ToColor();
			yield return null;
			t -= Time.deltaTime;
		}

		t = time * 0.5f;
		while (t > 0)
		{
			sprite.color = HSBColor.Lerp(from, to, t * 2 / time).ToColor();
			yield return null;
			t -= Time.deltaTime;
		}

		sprite.color = _originalColor;

		_currentEvent = !string.IsNullOrEmpty(finishEvent) ? finishEvent : null;
		_isFinished = true;
		_isPlaying = false;
	}
}
