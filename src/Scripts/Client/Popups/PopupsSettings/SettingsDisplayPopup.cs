/*
 * Lets the player choose a screen resolution, windowed mode and vertical sync, and apply them
 * together. OnConfigure builds a list of distinct resolution sizes from Screen.resolutions, sorts
 * it, and finds the current size in it. The arrow, window-mode and vSync buttons change only the
 * private fields _resolutionIndex, _fullScreenState and _vSync, and each change ends in
 * UpdateResolution to redraw the label and ticks. The Apply button compares these fields with the
 * live screen and quality settings and passes them to ChangeResolutionScreen.ChangeResolution only
 * when something differs.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace BravelandOnline
{
	public class SettingsDisplayPopup : Popup
	{
		[SerializeField]
		private PPSpriteButton _closeButton;

		[SerializeField]
		private PPSpriteButton _applyButton;

		[SerializeField]
		private PPSpriteButton _leftButton;

		[SerializeField]
		private PPSpriteButton _rightButton;

		[SerializeField]
		private PPTextMesh _resolutionText;

		[SerializeField]
		private PPSpriteButton _windowModeButton;

		[SerializeField]
		private PPSprite _windowModeTick;

		[SerializeField]
		private PPSpriteButton _vSyncButton;

		[SerializeField]
		private PPSprite _vSyncTick;

		/// <summary>
		/// Distinct width/height pairs in ascending order, built by OnConfigure; _resolutionIndex
		/// points into it.
		/// </summary>
		private global::System.Collections.Generic.List<SettingsDisplayPopup.ResolutionInfo> _resolutions;

		private int _resolutionIndex;

		private bool _fullScreenState;

		private int _vSync;

		protected override void OnConfigure()
		{
			_resolutions = new global::System.Collections.Generic.List<SettingsDisplayPopup.ResolutionInfo>();
			// Unity can list the same size more than once, for example at different refresh rates,
			// so each size is added only if no entry with equal width and height exists yet.
			foreach (Resolution resolution in Screen.resolutions)
			{
				int num = -1;
				for (int i = 0; i < _resolutions.Count; i++)
				{
					if (_resolutions[i].width == resolution.width && _resolutions[i].height == resolution.height)
					{
						num = i;
						break;
					}
				}
				if (num < 0)
				{
					_resolutions.Add(new SettingsDisplayPopup.ResolutionInfo
					{
						width = resolution.width,
						height = resolution.height
					});
				}
			}
			// Sorts by width, then by height, so the arrows step through sizes from smallest to
			// largest.
			_resolutions.Sort(new global::System.Comparison<SettingsDisplayPopup.ResolutionInfo>(this.ResolutionComparison));
			_resolutionIndex = 0;
			_fullScreenState = Screen.fullScreen;
			// In full screen the display mode is used; in a window the window's own size is used,
			// because that is what the player sees.
			Resolution resolution2 = (!_fullScreenState) ? new Resolution
			{
				width = Screen.width,
				height = Screen.height
			} : Screen.currentResolution;
			// If the current size is not in the list, the index stays 0, which is the smallest
			// size.
			for (int j = 0; j < _resolutions.Count; j++)
			{
				if (_resolutions[j].width == resolution2.width && _resolutions[j].height == resolution2.height)
				{
					_resolutionIndex = j;
					break;
				}
			}
			_vSync = QualitySettings.vSyncCount;
			this.UpdateResolution();
		}

		/// <summary>
		/// Orders by width first, with height breaking ties: 1280×720 comes before 1280×1024, which
		/// comes before 1920×1080.
		/// </summary>
		private int ResolutionComparison(SettingsDisplayPopup.ResolutionInfo x, SettingsDisplayPopup.ResolutionInfo y)
		{
			if (x.width < y.width)
			{
				return -1;
			}
			if (x.width > y.width)
			{
				return 1;
			}
			if (x.height < y.height)
			{
				return -1;
			}
			if (x.height > y.height)
			{
				return 1;
			}
			return 0;
		}

		private void UpdateResolution()
		{
			// With an empty list the label keeps its text, and only the ticks are redrawn.
			if (_resolutionIndex < _resolutions.Count)
			{
				SettingsDisplayPopup.ResolutionInfo resolutionInfo = _resolutions[_resolutionIndex];
				_resolutionText.text = string.Format("{0}×{1}", resolutionInfo.width.ToString(), resolutionInfo.height.ToString());
			}
			// The window-mode tick shows when the choice is windowed, that is when
			// _fullScreenState is false.
			_windowModeTick.opacity = ((!_fullScreenState) ? 1f : 0f);
			_vSyncTick.opacity = ((_vSync != 0) ? 1f : 0f);
		}

		protected override void OnOpen()
		{
			this._closeButton.Tap = new Action<PPButtonBase>(base.CloseHandler);
			this._leftButton.Tap = new Action<PPButtonBase>(this.OnResoultionTap);
			this._rightButton.Tap = new Action<PPButtonBase>(this.OnResoultionTap);
			this._applyButton.Tap = new Action<PPButtonBase>(this.OnApplyTap);
			this._windowModeButton.Tap = new Action<PPButtonBase>(this.OnWindowModeTap);
			this._vSyncButton.Tap = new Action<PPButtonBase>(this.OnVSyncTap);
		}

		private void OnWindowModeTap(PPButtonBase button)
		{
			this._fullScreenState = !this._fullScreenState;
			this.UpdateResolution();
		}

		private void OnVSyncTap(PPButtonBase button)
		{
			// Any non-zero vSync count, such as 2, becomes 0, and 0 becomes 1.
			this._vSync = ((this._vSync != 0) ? 0 : 1);
			this.UpdateResolution();
		}

		private void OnApplyTap(PPButtonBase button)
		{
			if (this._resolutionIndex < this._resolutions.Count)
			{
				SettingsDisplayPopup.ResolutionInfo resolutionInfo = this._resolutions[this._resolutionIndex];
				// Measures the current size the same way as OnConfigure, so an unchanged selection
				// compares as equal.
				Resolution resolution = (!Screen.fullScreen) ? new Resolution
				{
					width = Screen.width,
					height = Screen.height
				} : Screen.currentResolution;
				// Calls ChangeResolution only if size, full-screen state or vSync count differs
				// from what is live now.
				if (resolutionInfo.width != resolution.width || resolutionInfo.height != resolution.height || this._fullScreenState != Screen.fullScreen || this._vSync != QualitySettings.vSyncCount)
				{
					ChangeResolutionScreen.ChangeResolution(resolutionInfo.width, resolutionInfo.height, this._fullScreenState, this._vSync);
				}
			}
			else if (this._fullScreenState != Screen.fullScreen || this._vSync != QualitySettings.vSyncCount)
			{
				// With no listed resolutions, the toggles can still be applied, and the display's
				// current resolution is kept.
				Resolution currentResolution = Screen.currentResolution;
				ChangeResolutionScreen.ChangeResolution(currentResolution.width, currentResolution.height, this._fullScreenState, this._vSync);
			}
		}

		private void OnResoultionTap(PPButtonBase button)
		{
			// Adds button.Index to the index and wraps it around the list. Adding Count first
			// keeps the sum non-negative for a step of -1. With 5 entries, index 0 and Index -1
			// gives (5+0-1)%5 = 4, the last entry.
			this._resolutionIndex = (this._resolutions.Count + this._resolutionIndex + button.Index) % this._resolutions.Count;
			this.UpdateResolution();
		}

		private class ResolutionInfo
		{
			public int width;

			public int height;
		}
	}
}
