using System;

namespace RalteNex
{
	/// <summary>
	/// One object of T for the whole run, made on first use. A class derives from GlobalSingleton&lt;Self&gt; to be
	/// reached as Self.current; GlobalSingleton&lt;T&gt;.current reaches the same object.
	/// </summary>
	public class GlobalSingleton<T> where T : class
	{
		static T s_current;

		public static T current
		{
			get
			{
				if (s_current == null)
				{
					Initialize();
				}
				else
				{
					var singleton = s_current as GlobalSingleton<T>;
					if (singleton != null)
					{
						singleton.Refresh();
					}
				}
				return s_current;
			}
		}

		public static void Initialize()
		{
			if (s_current != null)
			{
				return;
			}
			var instance = (T)Activator.CreateInstance(typeof(T), true);
			s_current = instance;
			var singleton = instance as GlobalSingleton<T>;
			if (singleton != null)
			{
				singleton.Setup();
			}
		}

		internal virtual void Setup()
		{
			DoAwake();
		}

		// On each use after the first.
		internal virtual void Refresh()
		{
		}

		protected virtual void DoAwake()
		{
		}
	}
}
