/*
 * Drives a built-in Animation component and learns its progress from callbacks, forwarded by
 * UnityBuiltinAnimationHelper to Event, Release and Finished. Either a Finished or a Release call
 * marks the animation finished. After Release, Stop and ReleaseAnimationSequence do nothing. With
 * destroyOnStop set, the object is destroyed when the sequence releases it or one frame after
 * Finished.
 */
using System.Collections;
using UnityEngine;
using RalteNex;

public class UnityBuiltinAnimation : AnimationBase
{
	public Animation animation;
	public bool destroyOnStop;
	public bool moveToTarget;
	public CreatureStackAnimationLocation moveLocation;
	public Vector3 moveOffset;

	private bool _isFinished;
	private bool _released;
	private string _currentEvent;

	public override string currentEvent {
		get {
			return _currentEvent;
		}
	}

	public override bool isFinished {
		get {
			return _isFinished || _released;
		}
	}

	public override void ReleaseAnimationSequence (AnimationSequence animationSequence)
	{
		if (_released) {
			return;
		}
		// The checks on this and gameObject skip destruction when the object is already destroyed.
		if (this && destroyOnStop && gameObject) {
			Destroy (gameObject);
		}
	}

	public override void Play ()
	{
		if (target != null && moveToTarget) {
			var t = transform;
			var p = target.transform.position;
			p.z = target.field.GetZForY (p.y) - 5;
			p += moveOffset;
			// A Top location raises the point by the target creature's visual height.
			if (target.creature != null && moveLocation == CreatureStackAnimationLocation.Top) {
				p.y += target.creature.creature.visualHeight;
			}
			t.position = p;
		}
		animation.Play ();
	}

	public override void Stop ()
	{
		if (_released) {
			return;
		}
		animation.Stop ();
	}

	public void Event (string name)
	{
		_currentEvent = name.IfEmpty ((string)null);
	}

	public void Release ()
	{
		_released = true;
	}

	/// <summary>
	/// With destroyOnStop set, destruction waits one frame through the DestroyOnStop coroutine, so
	/// isFinished is already true before the object goes.
	/// </summary>
	public void Finished ()
	{
		_isFinished = true;
		if (destroyOnStop) {
			StartCoroutine (DestroyOnStop ());
		}
	}

	IEnumerator DestroyOnStop ()
	{
		yield return null;
		Destroy (gameObject);
	}
}
