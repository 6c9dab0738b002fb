/*
 * Tracks the active screen in a static field; the getter falls back to finding one in the scene
 * and waking it, and OnDestroy clears the field only when it holds this instance.
 */
using UnityEngine;

namespace BravelandOnline
{
	public abstract class GameScreen : MonoBehaviour
	{
		private static GameScreen _current;

		protected bool awaken;

		public static GameScreen current
		{
			get { return _current != null ? _current : Load(); }
			private set { _current = value; }
		}

		private static GameScreen Load()
		{
			var screen = (GameScreen)FindObjectOfType(typeof(GameScreen));

			if (screen == null)
			{
				return null;
			}

			screen.Awake();
			return screen;
		}

		protected void Awake()
		{
			// The flag lets DoAwake run only once per instance, even when both Load and Unity call
			// Awake.
			if (awaken)
			{
				return;
			}

			awaken = true;
			_current = this;
			DoAwake();
		}

		protected void OnDestroy()
		{
			if (_current == this)
			{
				_current = null;
				DoDestroy();
			}
		}

		protected virtual void DoAwake()
		{
		}

		protected virtual void DoDestroy()
		{
		}
	}
}
