/*
 * A pooled, reference-counted group that tracks IAnimation objects until they finish. Play and
 * Monitor retain each animation and put it in a pending list. ScanEvents and CheckFinished move
 * pending entries to the active list, collect current events, and release entries that report
 * finished or whose Unity object was destroyed. They also call per-animation and whole-sequence
 * finish handlers. A parent sequence is retained and used by GetExtra for values not set locally.
 * Cleanup runs when the pool reclaims the sequence: it fires waiting finish handlers and releases
 * everything still held.
 */
using System;
using System.Collections.Generic;

using RalteNex;

public class AnimationSequence : PooledObject<AnimationSequence, object>
{
	/// <summary>
	/// Extra parameters 1 and 2 are stored in slots 0 and 1. Parameter 0 means none.
	/// </summary>
	const int MaxExtraParams = 2;

	object[] _extra;

	AnimationSequence _parent;
	List<IAnimation> _pendingAnimations;
	List<IAnimation> _activeAnimations;
	List<string> _currentEvents;
	List<KeyValuePair<IAnimation, Action<AnimationSequence, IAnimation>>> _finishEvents;
	event Action<AnimationSequence> _finished;

	public List<string> currentEvents
	{
		get
		{
			return _currentEvents;
		}
	}

	public AnimationSequence parent
	{
		get
		{
			return _parent;
		}
		// The new parent is retained before the old one is released, so assigning the same
		// sequence again never lets its count reach zero in between.
		set
		{
			
			if (value != null)
			{
				value = value.Retain();
			}
			
			// Release the old parent
			if (_parent != null)
			{
				_parent.Release();
			}
			
			// Set to new parent
			_parent = value;
		}
	}

	public static AnimationSequence Acquire()
	{
		return AcquireInternal(null);
	}

	public void SetExtra(ActionExtraParameter index, object value)
	{
		if (index == 0)
		{
			return;
		}

		if (_extra == null)
		{
			_extra = new object[MaxExtraParams];
		}
		// Example: index 2 is stored in _extra[1].
		_extra[(int)index - 1] = value;
	}

	public object GetExtra(ActionExtraParameter index)
	{
		// A null or unset local value falls through to the parent chain, so a child sequence
		// inherits its parent's extras.
		object result = ((_extra != null && index != 0) ? _extra[(int)index - 1] : null);
		if (result == null && parent != null)
		{
			result = parent.GetExtra(index);
		}
		return result;
	}
	
	protected override void Initialize(object data)
	{
		base.Initialize(data);
	}
	
	protected override void Cleanup()
	{
		// Whole-sequence handlers run before the held animations are released.
		if (_finished != null)
		{
			_finished(this);
			_finished = null;
		}

		if (_pendingAnimations != null)
		{
			for (int i = _pendingAnimations.Count - 1; i >= 0; --i)
			{
				IAnimation animation = _pendingAnimations[i];
				_pendingAnimations.RemoveAt(i);
				animation.Release();
			}
		}
		
		if (_activeAnimations != null)
		{
			for (int i = _activeAnimations.Count - 1; i >= 0; --i)
			{
				IAnimation animation = _activeAnimations[i];
				_activeAnimations.RemoveAt(i);
				animation.Release();
			}
		}

		if (_currentEvents != null)
		{
			_currentEvents.Clear();
		}

		if (_extra != null)
		{
			Array.Clear(_extra, 0, _extra.Length);
		}

		if (_finishEvents != null)
		{
			_finishEvents.Clear();
		}

		parent = null;
	}

	public void Play(IAnimation animation, CreatureStack owner = null, FieldTile tile = null)
	{
		if (animation == null)
		{
			return;
		}
		animation.SetOwner(owner);
		animation.SetTarget(tile);
		// Monitor runs before Play so the animation is retained and linked to this sequence before
		// it starts; a chain therefore has its parent link when its own children begin.
		Monitor(animation);
		animation.Play();
	}
	
	public void Monitor(IAnimation animation)
	{
		if (animation == null)
		{
			return;
		}
		
		// This reference is held while the animation stays in the sequence. CheckFinished and
		// Cleanup give it back.
		animation = animation.Retain();
		animation.SetAnimationSequence(this);
		
		if (_pendingAnimations == null)
		{
			_pendingAnimations = new List<IAnimation>(1);
		}
		
		_pendingAnimations.Add(animation);
	}

	public void Finished(IAnimation animation, Action<AnimationSequence, IAnimation> handler)
	{
		if (animation == null || handler == null)
		{
			return;
		}

		// Handlers are only recorded for animations this sequence holds, pending or active. Other
		// animations are ignored silently.
		if ((_pendingAnimations == null || !_pendingAnimations.Contains(animation)))
		{
			if (_activeAnimations == null || !_activeAnimations.Contains(animation))
			{
				return;
			}
		}

		if (_finishEvents == null)
		{
			_finishEvents = new List<KeyValuePair<IAnimation,Action<AnimationSequence,IAnimation>>>(2);
		}

		_finishEvents.Add(new KeyValuePair<IAnimation, Action<AnimationSequence, IAnimation>>(animation, handler));
	}

	public void Finished(Action<AnimationSequence> handler)
	{
		if (handler == null)
		{
			return;
		}

		// When nothing was ever monitored, or both lists are empty, the handler runs at once
		// instead of waiting.
		if (_pendingAnimations == null || (_pendingAnimations.Count == 0 && (_activeAnimations == null || _activeAnimations.Count == 0)))
		{
			handler(this);
			return;
		}
		_finished += handler;
	}
	
	public bool ScanEvents()
	{
		if (_currentEvents != null)
		{
			_currentEvents.Clear();
		}
		int start = 0;
		
		// The pass repeats only if new animations became pending during the scan. Each later pass
		// starts at start, so it visits only the newly appended entries.
		do
		{
			// Prepare pending animations
			if (_pendingAnimations != null && _pendingAnimations.Count > 0)
			{
				if (_activeAnimations == null)
				{
					_activeAnimations = new List<IAnimation>(_pendingAnimations);
				}
				else
				{
					_activeAnimations.AddRange(_pendingAnimations);
				}
				_pendingAnimations.Clear();
			}
			
			// No animations at all
			if (_activeAnimations == null)
			{
				return false;
			}
			
			for (int i = _activeAnimations.Count - 1; i >= start; --i)
			{
				IAnimation animation = _activeAnimations[i];
				if (animation != null)
				{
					string e;
					if ((e = animation.currentEvent) != null)
					{
						if (_currentEvents == null)
						{
							_currentEvents = new List<string>(1);
						}
						
						_currentEvents.Add(e);
					}
				}
			}
			
			start = _activeAnimations.Count;
			
		} while (_pendingAnimations != null && _pendingAnimations.Count > 0);

		return _currentEvents != null && _currentEvents.Count > 0;
	}
	
	public bool CheckFinished()
	{
		int start = 0;
		
		do
		{
			// Prepare pending animations
			if (_pendingAnimations != null && _pendingAnimations.Count > 0)
			{
				if (_activeAnimations == null)
				{
					_activeAnimations = new List<IAnimation>(_pendingAnimations);
				}
				else
				{
					_activeAnimations.AddRange(_pendingAnimations);
				}
				_pendingAnimations.Clear();
			}
			
			// No animations at all
			if (_activeAnimations == null)
			{
				if (_finished != null)
				{
					_finished(this);
					_finished = null;
				}
				return true;
			}
			
			for (int i = _activeAnimations.Count - 1; i >= start; --i)
			{
				IAnimation animation = _activeAnimations[i];
				// An entry is done when it is null, reports isFinished, or is a destroyed Unity
				// object, which Unity's overloaded bool reports as false.
				if (animation == null || animation.isFinished || (animation is UnityEngine.Object && !(UnityEngine.Object)animation))
				{
					if (animation != null && _finishEvents != null && _finishEvents.Count > 0)
					{
						// Every handler registered for this animation runs once and is removed. j
						// advances only when nothing was removed, so no entry is skipped.
						for (int j = 0; j < _finishEvents.Count;)
						{
							KeyValuePair<IAnimation, Action<AnimationSequence, IAnimation>> pair = _finishEvents[j];
							if (pair.Key == animation)
							{
								if (pair.Value != null)
								{
									pair.Value(this, animation);
								}
								_finishEvents.RemoveAt(j);
							}
							else
							{
								++j;
							}
						}
					}

					// The animation first drops its link to this sequence (a chain stops and
					// releases its private sequence), and only then is this sequence's reference
					// returned.
					animation.ReleaseAnimationSequence(this);
					_activeAnimations.RemoveAt(i);
					animation.Release();
				}
			}
			
			start = _activeAnimations.Count;
			
		} while (_pendingAnimations != null && _pendingAnimations.Count > 0);

		// With nothing active, any handlers still stored can only belong to entries that are gone,
		// so they are dropped.
		if (_activeAnimations.Count == 0 && _finishEvents != null)
		{
			_finishEvents.Clear();
		}
		
		// There are still some active animations
		if (_activeAnimations.Count > 0)
		{
			return false;
		}

		// Everything is done
		if (_finished != null)
		{
			_finished(this);
			_finished = null;
			
		}
		return true;
	}
}
