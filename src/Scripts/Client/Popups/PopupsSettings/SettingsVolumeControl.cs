/*
 * Shows a volume level as a row of indicator sprites and changes it by one with the left and right
 * buttons. The level runs from 0 up to the number of indicators. Each change raises onChanged and
 * redraws only the indicators whose on/off state changed. The click sound is requested in Awake
 * and released in OnDestroy.
 */
using System;
using UnityEngine;

namespace BravelandOnline
{
	public class SettingsVolumeControl : MonoBehaviour
	{
		/// <summary>
		/// Raised once for each actual change of value, before the indicators are redrawn.
		/// </summary>
		public Action onChanged;

		[SerializeField]
		private PPSpriteButton _leftButton;

		[SerializeField]
		private PPSpriteButton _rightButton;

		[SerializeField]
		private PPSprite[] _indicators;

		[SerializeField]
		private string _indicatorOnSprite;

		[SerializeField]
		[PPSoundAlias]
		private string _clickSoundName;

		private int _value;

		/// <summary>
		/// The value the indicators last showed, so redraws can skip sprites that already match.
		/// </summary>
		private int _indicatorValue;

		private bool _started;

		private PPSound _clickSound;

		public int maxValue
		{
			get
			{
				return this._indicators.Length;
			}
		}

		public int value
		{
			get
			{
				return this._value;
			}
			set
			{
				// Clamps to 0..maxValue and returns early when nothing changes, so pressing at
				// either end raises no event.
				value = Mathf.Clamp(value, 0, this.maxValue);
				if (this._value == value)
				{
					return;
				}
				this._value = value;
				if (this.onChanged != null)
				{
					this.onChanged();
				}
				this.UpdateIndicators();
			}
		}

		private void Awake()
		{
			this._clickSound = PPSoundManager.current.RequestSound(this._clickSoundName);
		}

		private void Start()
		{
			this._leftButton.Tap = new Action<PPButtonBase>(this.OnClick);
			this._rightButton.Tap = new Action<PPButtonBase>(this.OnClick);
			this._started = true;
			// Draws the value that may have been set before Start, because UpdateIndicators does
			// nothing until _started is true.
			this.UpdateIndicators();
		}

		private void OnDestroy()
		{
			PPSoundManager.current.ReleaseSound(this._clickSound);
		}

		private void OnClick(PPButtonBase button)
		{
			// The sound plays even when the clamp leaves the value unchanged.
			this.value += button.Index;
			PPSoundManager.current.PlaySound(this._clickSound);
		}

		private void UpdateIndicators()
		{
			if (!this._started)
			{
				return;
			}
			for (int i = 0; i < this._indicators.Length; i++)
			{
				// Plays a sprite only when the indicator's on/off state differs between old and
				// new value. Going from 2 to 4 switches on indices 2 and 3 with the on sprite.
				// Indices at or above the value return to their startSprite.
				if (i < this._value != i < this._indicatorValue)
				{
					this._indicators[i].Play((i >= this._value) ? this._indicators[i].startSprite : this._indicatorOnSprite);
				}
			}
			this._indicatorValue = this._value;
		}
	}
}
