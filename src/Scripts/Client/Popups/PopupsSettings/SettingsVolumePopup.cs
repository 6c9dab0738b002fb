/*
 * Edits music and sound volume with two SettingsVolumeControl rows. OnConfigure turns the sound
 * manager's 0–1 volumes into indicator counts. OnOpen subscribes handlers that write each changed
 * count back as a fraction. OnClose clears these handlers, and the close button's Tap, again.
 */
using PPTech;
using System;
using UnityEngine;

namespace BravelandOnline
{
	public class SettingsVolumePopup : Popup
	{
		[SerializeField]
		private PPSpriteButton _closeButton;

		[SerializeField]
		private SettingsVolumeControl _musicControl;

		[SerializeField]
		private SettingsVolumeControl _soundControl;

		protected override void OnConfigure()
		{
			// Turns the 0–1 volume into a step between 0 and maxValue through
			// PPUtilities.LerpIntStrict.
			this._musicControl.value = PPUtilities.LerpIntStrict(0, this._musicControl.maxValue, PPSoundManager.current.musicVolumePersistent);
			this._soundControl.value = PPUtilities.LerpIntStrict(0, this._soundControl.maxValue, PPSoundManager.current.soundVolume);
		}

		protected override void OnOpen()
		{
			// Subscriptions use += here and are removed in OnClose by setting the delegates to
			// null.
			this._closeButton.Tap += new Action<PPButtonBase>(base.CloseHandler);
			this._musicControl.onChanged += new Action(this.MusicChanged);
			this._soundControl.onChanged += new Action(this.SoundChanged);
		}

		protected override void OnClose()
		{
			this._closeButton.Tap = null;
			this._musicControl.onChanged = null;
			this._soundControl.onChanged = null;
		}

		private void MusicChanged()
		{
			// The two ends are written as exactly 0 and 1, and other steps as value/maxValue; with
			// 5 indicators, step 3 gives 0.6.
			if (this._musicControl.value == 0)
			{
				PPSoundManager.current.musicVolumePersistent = 0f;
			}
			else if (this._musicControl.value == this._musicControl.maxValue)
			{
				PPSoundManager.current.musicVolumePersistent = 1f;
			}
			else
			{
				PPSoundManager.current.musicVolumePersistent = (float)this._musicControl.value / (float)this._musicControl.maxValue;
			}
		}

		private void SoundChanged()
		{
			// Same mapping as MusicChanged, written to the sound effects volume.
			if (this._soundControl.value == 0)
			{
				PPSoundManager.current.soundVolume = 0f;
			}
			else if (this._soundControl.value == this._soundControl.maxValue)
			{
				PPSoundManager.current.soundVolume = 1f;
			}
			else
			{
				PPSoundManager.current.soundVolume = (float)this._soundControl.value / (float)this._soundControl.maxValue;
			}
		}
	}
}
