/*
 * Plays a set of start animations, then launches more animations when named events appear, either
 * raised by running children or scheduled at fixed times. Play gets a private AnimationSequence,
 * starts each child through it and runs the Process coroutine. Each frame, Process scans child
 * events, fires time events that are due, and finishes once the sequence has no running child and
 * no time event is left. Selected event names are passed on through currentEvent so an enclosing
 * sequence can react. SetAnimationSequence makes that outer sequence the parent of the private
 * one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AnimationChain : AnimationBase
{
	public AnimationBase[] startAnimations;
	public AnimationChainEvent[] events;
	public AnimationChainTimeEvent[] timeEvents;
	public AnimationChainEventOutput[] output;

	public string pauseOnEvent;
	public bool destroyOnFinish;

	bool _isFinished;
	string _currentEvent;

	AnimationSequence _animationSequence;
	List<IAnimation> _animations = new List<IAnimation>(2);
	List<AnimationChainTimeEvent> _timeEvents;
	bool _isPlaying;

	public override bool isFinished
	{
		get
		{
			return _isFinished;
		}
	}

	public override string currentEvent
	{
		get
		{
			return _currentEvent;
		}
	}

	public override void Play()
	{
		if (_animationSequence == null)
		{
			_animationSequence = AnimationSequence.Acquire();
		}

		bool hasAnimations = false;

		if (startAnimations != null)
		{
			for (int i = 0; i < startAnimations.Length; ++i)
			{
				AnimationBase animation = AnimationBase.GetAnimation(startAnimations[i]);
				if (animation != null)
				{
					_animations.Add(animation);
					_animationSequence.Play(animation, owner, target);
					hasAnimations = true;
				}
			}
		}
		
		// With no child started and no time events there is nothing to wait for, so the chain
		// finishes at once and starts no coroutine.
		if (hasAnimations || (timeEvents != null && timeEvents.Length > 0))
		{
			_isFinished = false;
			StartCoroutine("Process");
		}
		else
		{
			_currentEvent = null;
			_isFinished = true;
		}
	}

	public override void Stop()
	{
		if (_isPlaying)
		{
			StopCoroutine("Process");
			_isPlaying = false;
		}

		foreach (var i in _animations)
		{
			i.Stop();
		}
		_animations.Clear();

		if (_animationSequence != null)
		{
			_animationSequence.Release();
			_animationSequence = null;
		}
	}
	
	public override void SetAnimationSequence(AnimationSequence animationSequence)
	{
		base.SetAnimationSequence(animationSequence);

		// The private sequence is created here when Play has not run yet, so the parent link
		// exists before any child starts. The parent setter retains the outer sequence.
		if (_animationSequence == null)
		{
			_animationSequence = AnimationSequence.Acquire();
		}
		_animationSequence.parent = animationSequence;
	}

	public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
	{
		base.ReleaseAnimationSequence(animationSequence);

		if (_isPlaying)
		{
			// Unity's overloaded bool is false for a destroyed component, for example after
			// destroyOnFinish, so StopCoroutine is skipped in that case.
			if (this)
			{
				StopCoroutine("Process");
			}
			_isPlaying = false;
		}

		_animations.Clear();

		if (_animationSequence != null)
		{
			_animationSequence.Release();
			_animationSequence = null;
		}
	}

	IEnumerator Process()
	{
		_isPlaying = true;

		float time = 0;

		if (timeEvents != null && timeEvents.Length > 0)
		{
			if (_timeEvents == null)
			{
				_timeEvents = new List<AnimationChainTimeEvent>(timeEvents.Length);
			}
			else
			{
				_timeEvents.Clear();
			}
			
			_timeEvents.AddRange(timeEvents);
			// Time events are sorted by descending time so the earliest sits at the end, and the
			// loop below fires and removes entries from the tail. Example: times 0.5, 0 and 1
			// become 1, 0.5, 0; time starts at 0, so the 0 entry fires on the first pass before
			// any frame wait.
			_timeEvents.Sort((a, b) =>
			{
				if (a.time < b.time)
				{
					return 1;
				}
				if (a.time > b.time)
				{
					return -1;
				}
				return 0;
			});
		}
		
		while (true)
		{
			_currentEvent = null;
			if (_animationSequence != null && _animationSequence.ScanEvents())
			{
				for (int i = 0; i < _animationSequence.currentEvents.Count; i++)
				{
					string eventName = _animationSequence.currentEvents[i];
					ProcessEvent(eventName);
				}
			}

			if (_timeEvents != null && _timeEvents.Count > 0)
			{
				for (int i = _timeEvents.Count - 1; i >= 0; --i)
				{
					AnimationChainTimeEvent timeEvent = _timeEvents[i];
					// Entries nearer the front have later times, so the first one still in the
					// future ends the scan.
					if (timeEvent.time > time)
					{
						break;
					}

					if (!string.IsNullOrEmpty(timeEvent.name))
					{
						ProcessEvent(timeEvent.name);
					}

					_timeEvents.RemoveAt(i);
				}
			}

			// The chain completes only when every child is finished or released and every time
			// event has fired.
			if (_animationSequence.CheckFinished()
				&& (_timeEvents == null 
				|| _timeEvents.Count == 0))
			{
				_isFinished = true;
				_isPlaying = false;
				_animations.Clear();
				
				if (destroyOnFinish)
				{
					yield return null; // wait a frame so a matching animation stop event can be processed
					Destroy(gameObject);
				}
				yield break;
			}
			
			yield return null;
			
			time += Time.deltaTime;
		}
	}

	void ProcessEvent(string e)
	{
		if (events != null)
		{
			for (int i =0; i < events.Length; ++i)
			{
				AnimationChainEvent chainEvent = events[i];
				if (e != chainEvent.name)
				{
					continue;
				}
				
				AnimationBase animation = AnimationBase.GetAnimation(chainEvent.animation);
				if (animation != null)
				{
					_animations.Add(animation);
					_animationSequence.Play(animation, owner, target);
				}
			}
		}
		
		// Only the first matching output per frame is exposed, because _currentEvent is reset to
		// null at the top of each loop pass. A non-empty output string renames the event;
		// otherwise the input name is used.
		if (_currentEvent == null && output != null)
		{
			for (int i = 0; i < output.Length; ++i)
			{
				AnimationChainEventOutput eventOutput = output[i];
				if (e == eventOutput.name)
				{
					_currentEvent = !string.IsNullOrEmpty(eventOutput.output) ? eventOutput.output : eventOutput.name;
					break;
				}
			}
		}
	}
}

[System.Serializable]
public class AnimationChainEvent
{
	public string name;
	public AnimationBase animation;
}

[System.Serializable]
public class AnimationChainEventOutput
{
	public string name;
	public string output;
}

[System.Serializable]
public class AnimationChainTimeEvent
{
	public string name;
	public float time;
}
