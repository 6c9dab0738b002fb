/*
 * Wraps a SwfClipController as a pooled, reference-counted IAnimation whose events are the frame
 * labels the clip passes. Acquire registers it with ClipAnimationManager. After each SWF late
 * update, the manager calls UpdateState, which hands out one queued label as currentEvent. The
 * animation is finished once the clip stops or switches to another asset and every queued label
 * has been delivered. The play, stop and sequence methods do nothing, because the controller
 * drives playback.
 */
using UnityEngine;
using System.Collections.Generic;
using FTRuntime;
using RalteNex;

public class ClipAnimation : PooledObject<ClipAnimation, SwfClipController>, IAnimation, IRefCountObject
{
	SwfClipController _controller;

	List<string> _events;
	
	string _currentEvent;
	
	bool _changeClip;
	
	SwfClipAsset _lastAsset;
	
	public static ClipAnimation Acquire(SwfClipController controller)
	{
		ClipAnimation animation = AcquireInternal(controller);
		ClipAnimationManager.current.Register(animation);
		return animation;
	}

	public bool isFinished
	{
		get
		{
			// Example: a stopped clip with one label still queued is not finished until
			// UpdateState has consumed that label.
			return (_controller.isStopped || _changeClip)
				&& (_events == null || _events.Count == 0);
		}
	}

	public string currentEvent
	{
		get
		{
			return _currentEvent;
		}
	}
	
	protected override void Initialize(SwfClipController data)
	{
		_controller = data;
		_controller.OnStopPlayingEvent += OnStopPlayingEvent;
		_controller.clip.OnChangeCurrentFrameEvent += Clip_OnChangeCurrentFrameEvent;
		
		_lastAsset = _controller.clip.clip;
		_controller.clip.OnChangeClipEvent += Clip_OnChangeClipEvent;
	}
	
	protected override void Cleanup()
	{
		if (_controller)
		{
			_controller.OnStopPlayingEvent -= OnStopPlayingEvent;
			
			if (_controller.clip)
			{
				_controller.clip.OnChangeCurrentFrameEvent -= Clip_OnChangeCurrentFrameEvent;
				
				_controller.clip.OnChangeClipEvent -= Clip_OnChangeClipEvent;
			}
			_controller = null;
		}

		_lastAsset = null;
		
		if (_events != null)
		{
			_events.Clear();
		}

		_changeClip = false;
		_currentEvent = null;
	}
	
	void OnStopPlayingEvent(SwfClipController controller)
	{
		_changeClip = true;
		controller.clip.OnChangeCurrentFrameEvent -= Clip_OnChangeCurrentFrameEvent;
		controller.clip.OnChangeClipEvent -= Clip_OnChangeClipEvent;
		controller.OnStopPlayingEvent -= OnStopPlayingEvent;

		// With no label showing or queued, it leaves the manager now. Otherwise UpdateState
		// reports false once the queue is drained, and the manager drops it then.
		if (_currentEvent == null)
		{
			if (_events == null || _events.Count == 0)
			{
				ClipAnimationManager.current.Unregister(this);
			}
		}
	}

	void Clip_OnChangeClipEvent(SwfClip obj)
	{
		// This event also fires when the same asset is assigned again. Only a different asset ends
		// this animation.
		if (_lastAsset != _controller.clip.clip)
		{
			_changeClip = true;
			OnStopPlayingEvent(_controller);
		}
		else
		{
			_changeClip = false;
		}
	}
	
	void Clip_OnChangeCurrentFrameEvent(SwfClip obj)
	{
		string currentFrameLabel = obj.GetCurrentFrameLabel();
		
		if (string.IsNullOrEmpty(currentFrameLabel))
		{
			return;
		}

		if (_events == null)
		{
			_events = new List<string>(1);
		}
		
		_events.Add(currentFrameLabel);
	}

	/// <summary>
	/// Only one label is taken per call, so two labels reached in one frame appear on consecutive
	/// frames. The result is false once the queue is empty and the controller is destroyed or the
	/// clip has stopped or changed.
	/// </summary>
	internal bool UpdateState()
	{
		_currentEvent = null;
		if (_events != null && _events.Count > 0)
		{
			_currentEvent = _events[0];
			_events.RemoveAt(0);
			return true;
		}
		
		if (!_controller || _changeClip)
		{
			return false;
		}
		
		return true;
	}
	
	public void SetAnimationSequence(AnimationSequence animationSequence) { }
	public void ReleaseAnimationSequence(AnimationSequence animationSequence) { }
	public void SetOwner(CreatureStack stack) { }
	public void SetTarget(FieldTile tile) { }

	public void Play() { }
	public void Stop() { }
	IAnimation IAnimation.Retain() { return Retain(); }
}
