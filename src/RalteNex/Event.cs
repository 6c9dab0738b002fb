using System;
using System.Collections.Generic;

namespace RalteNex
{
	/// <summary>
	/// A list of listeners fired together. A listener added or removed while firing takes effect from the next Fire.
	/// </summary>
	public class Event
	{
		readonly List<Action> _listeners = new List<Action>();

		public void AddListener(Action listener)
		{
			_listeners.Add(listener);
		}

		public void RemoveListener(Action listener)
		{
			_listeners.Remove(listener);
		}

		public void Fire()
		{
			foreach (var listener in _listeners.ToArray())
				listener();
		}
	}

	public class Event<T>
	{
		readonly List<Action<T>> _listeners = new List<Action<T>>();

		public void AddListener(Action<T> listener)
		{
			_listeners.Add(listener);
		}

		public void RemoveListener(Action<T> listener)
		{
			_listeners.Remove(listener);
		}

		public void RemoveAllListeners()
		{
			_listeners.Clear();
		}

		public void Fire(T arg)
		{
			foreach (var listener in _listeners.ToArray())
				listener(arg);
		}
	}

	public class Event<T1, T2>
	{
		readonly List<Action<T1, T2>> _listeners = new List<Action<T1, T2>>();

		public void AddListener(Action<T1, T2> listener)
		{
			_listeners.Add(listener);
		}

		public void RemoveListener(Action<T1, T2> listener)
		{
			_listeners.Remove(listener);
		}

		public void Fire(T1 arg1, T2 arg2)
		{
			foreach (var listener in _listeners.ToArray())
				listener(arg1, arg2);
		}
	}
}
