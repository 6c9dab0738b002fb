using System.Collections.Generic;

namespace RalteNex
{
	/// <summary>
	/// A reference-counted object reused from a pool: AcquireInternal takes one (count 1) and initializes it with
	/// the data; the Release that brings the count to zero cleans it up and puts it back.
	/// </summary>
	public abstract class PooledObject<TSelf, TData> : IRefCountObject
		where TSelf : PooledObject<TSelf, TData>, new()
	{
		static readonly Stack<TSelf> s_pool = new Stack<TSelf>();

		int _retains;

		protected static TSelf AcquireInternal(TData data)
		{
			TSelf obj = s_pool.Count > 0 ? s_pool.Pop() : new TSelf();
			obj._retains = 1;
			obj.Initialize(data);
			return obj;
		}

		public TSelf Retain()
		{
			++_retains;
			return (TSelf)this;
		}

		IRefCountObject IRefCountObject.Retain()
		{
			return Retain();
		}

		public void Release()
		{
			if (--_retains == 0)
			{
				Cleanup();
				s_pool.Push((TSelf)this);
			}
		}

		protected virtual void Initialize(TData data)
		{
		}

		protected virtual void Cleanup()
		{
		}
	}
}
