// Engine stand-in (Unity is a host that can't be had here): MonoBehaviour, its messages found by reflection
// (also private ones, also in base classes) and coroutines with Unity's yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool m_Started;
		[NonSerialized] internal bool m_Notified;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine(this, routine);
			EngineHost.s_Coroutines.Add(co);
			co.Step();
			return co;
		}

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			var m = Messages.Find(GetType(), methodName);
			var routine = m == null ? null : (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
			if (routine == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			var co = StartCoroutine(routine);
			if (co != null) co.m_MethodName = methodName;
			return co;
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (var co in EngineHost.s_Coroutines)
				if (co.m_Owner == this && co.m_Routine == routine) co.Stop();
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.m_Owner == this) routine.Stop();
		}

		public void StopCoroutine(string methodName)
		{
			foreach (var co in EngineHost.s_Coroutines)
				if (co.m_Owner == this && co.m_MethodName == methodName) co.Stop();
		}

		public void StopAllCoroutines()
		{
			foreach (var co in EngineHost.s_Coroutines)
				if (co.m_Owner == this) co.Stop();
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}

	// One running coroutine: it steps its routine, waits on what the routine yields, and hands control back
	// to the coroutines waiting on it when it ends.
	public sealed class Coroutine : YieldInstruction
	{
		enum Wait { Frame, Seconds, EndOfFrame, FixedUpdate, Other, Done }

		internal readonly MonoBehaviour m_Owner;
		internal readonly IEnumerator m_Routine;
		internal string m_MethodName;
		Wait m_Wait;
		int m_Frame;
		float m_Until;
		object m_Other;
		bool m_Stepping, m_Stopped;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_Owner = owner;
			m_Routine = routine;
		}

		internal bool done { get { return m_Wait == Wait.Done; } }
		bool finished { get { return m_Wait == Wait.Done && !m_Stopped; } }

		internal void Stop()
		{
			if (m_Wait == Wait.Done) return;
			m_Wait = Wait.Done;
			m_Stopped = true;
		}

		// Whether the coroutine should step now, in the given phase of the frame.
		internal bool Ready(int phase)
		{
			if (m_Wait == Wait.Done || m_Stepping) return false;
			if (!m_Owner.alive || !m_Owner.gameObject.activeInHierarchy) { Stop(); return false; }
			switch (m_Wait)
			{
				case Wait.Frame: return phase == EngineHost.PhaseUpdate && Time.s_Frame > m_Frame;
				case Wait.Seconds: return phase == EngineHost.PhaseUpdate && Time.s_Frame > m_Frame && Time.time >= m_Until;
				case Wait.EndOfFrame: return phase == EngineHost.PhaseEndOfFrame;
				case Wait.FixedUpdate: return phase == EngineHost.PhaseFixed;
				default:
					var op = m_Other as AsyncOperation;
					return op != null && op.isDone && phase == EngineHost.PhaseUpdate;
			}
		}

		internal void Step()
		{
			m_Stepping = true;
			try
			{
				while (m_Wait != Wait.Done)
				{
					bool more;
					try
					{
						more = m_Routine.MoveNext();
					}
					catch (Exception e)
					{
						Debug.LogException(e, m_Owner);
						more = false;
					}
					// A routine that ends in the step that stopped it (deactivating its own object) has finished.
					if (m_Wait == Wait.Done && more) return;
					if (!more)
					{
						m_Wait = Wait.Done;
						m_Stopped = false;
						foreach (var co in EngineHost.s_Coroutines.ToArray())
							if (co.m_Other == this && co.m_Wait == Wait.Other && !co.m_Stepping) co.Step();
						return;
					}
					var y = m_Routine.Current;
					m_Other = y;
					m_Frame = Time.s_Frame;
					if (y is WaitForSeconds) { m_Wait = Wait.Seconds; m_Until = Time.time + ((WaitForSeconds)y).m_Seconds; }
					else if (y is WaitForEndOfFrame) m_Wait = Wait.EndOfFrame;
					else if (y is WaitForFixedUpdate) m_Wait = Wait.FixedUpdate;
					else if (y is Coroutine) { m_Wait = Wait.Other; if (((Coroutine)y).finished) continue; }
					else if (y is AsyncOperation) m_Wait = Wait.Other;
					else if (y is IEnumerator)
					{
						var child = new Coroutine(m_Owner, (IEnumerator)y);
						m_Other = child;
						m_Wait = Wait.Other;
						EngineHost.s_Coroutines.Add(child);
						child.Step();
						if (child.finished) continue;
					}
					else m_Wait = Wait.Frame;
					return;
				}
			}
			finally
			{
				m_Stepping = false;
			}
		}
	}

	// The message methods of a behaviour's class, found once per class by name.
	internal static class Messages
	{
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Cache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		internal static MethodInfo Find(Type type, string name)
		{
			Dictionary<string, MethodInfo> byName;
			if (!s_Cache.TryGetValue(type, out byName)) s_Cache[type] = byName = new Dictionary<string, MethodInfo>();
			MethodInfo m;
			if (byName.TryGetValue(name, out m)) return m;
			for (var t = type; t != null && m == null; t = t.BaseType)
			{
				foreach (var candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (candidate.Name == name && candidate.GetParameters().Length <= 1 && !candidate.ContainsGenericParameters)
					{
						if (m == null || candidate.GetParameters().Length == 0) m = candidate;
					}
			}
			byName[name] = m;
			return m;
		}
	}
}
