/*
 * Wraps a sprite's playback cookie as a pooled IAnimation so it can sit in an animation sequence.
 * Acquire takes the sprite's current cookie, Initialize retains it, and Cleanup releases it and
 * drops the Finished callback. Adding the wrapper to a sequence retains it and releasing the
 * sequence releases it. Play and Stop do nothing, so the sprite itself drives playback.
 */
using UnityEngine;
using System;
using RalteNex;

public class SpriteAnimation : PooledObject<SpriteAnimation, PPSpriteAnimationCookie>, IAnimation
{

	private PPSpriteAnimationCookie _cookie;
	public System.Action Finished;

	/// <summary>
	/// Reading this property has a side effect: the first read after the cookie finishes invokes
	/// Finished and clears it, so the callback fires at most once.
	/// </summary>
	public bool isFinished {
		get {
			if (_cookie.isFinished) {
				if (Finished != null) {
					Finished();
					Finished = null;
				}
				return true;
			} else {
				return false;
			}
		}
	}

	public string currentEvent {
		get {
			// Only the first pending cookie event is reported, or null when there is none.
			return _cookie.currentEvents.Count > 0 ? _cookie.currentEvents [0] : null;
		}
	}

	public static SpriteAnimation Acquire (PPSprite sprite)
	{
		var cookie = sprite.GetCookie ();
		// Returns null without touching the pool when the sprite has no cookie.
		return cookie != null ? AcquireInternal (cookie) : null;
	}

	protected override void Initialize (PPSpriteAnimationCookie data)
	{
		_cookie = data.Retain ();
	}

	protected override void Cleanup ()
	{
		_cookie.Release ();
		_cookie = null;
		Finished = null;
	}

	#region IAnimation implementation

	public void SetAnimationSequence (AnimationSequence animationSequence)
	{
		Retain ();
	}

	public void ReleaseAnimationSequence (AnimationSequence animationSequence)
	{
		Release ();
	}

	public void SetOwner(CreatureStack stack) {}
	public void SetTarget(FieldTile tile) {}

	public void Play ()
	{
	}

	public void Stop ()
	{
	}

	IAnimation IAnimation.Retain ()
	{
		return Retain ();
	}

	#endregion
}
