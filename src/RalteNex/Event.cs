using System;
using System.Collections.Generic;

namespace RalteNex
{
	/// <summary>
	/// A list of listeners fired together. A listener added or removed while firing takes effect from the next Fire;
	/// one whose object was destroyed is dropped.
	/// </summary>
	public abstract class EventBase<TListener> where TListener : Delegate
	{
		readonly List<TListener> _listeners = new List<TListener>();

		public void AddListener(TListener listener)
		{
			_listeners.Add(listener);
		}

		public void RemoveListener(TListener listener)
		{
			_listeners.Remove(listener);
		}

		protected void Clear()
		{
			_listeners.Clear();
		}

		protected TListener[] listeners
		{
			get
			{
				_listeners.RemoveAll(l => l.Target is UnityEngine.Object o && !o);
				return _listeners.ToArray();
			}
		}
	}

	public class Event : EventBase<Action>
	{
		public void Fire()
		{
			foreach (var listener in listeners)
				listener();
		}
	}

	public class Event<T> : EventBase<Action<T>>
	{
		public void RemoveAllListeners()
		{
			Clear();
		}

		public void Fire(T arg)
		{
			foreach (var listener in listeners)
				listener(arg);
		}
	}

	public class Event<T1, T2> : EventBase<Action<T1, T2>>
	{
		public void Fire(T1 arg1, T2 arg2)
		{
			foreach (var listener in listeners)
				listener(arg1, arg2);
		}
	}
}
