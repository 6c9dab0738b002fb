/*
 * Shows the player's free chest count and a countdown, and opens chests. Start draws the initial
 * state, and Update polls Player.current.chestFree every frame and redraws only what changed. A
 * tap runs the chest's Consume coroutine, updates the particle accent and, if there is a result,
 * spawns the result popup and saves. A level-up from the result popup closes the parent Shop2Popup
 * and passes its onLevelUp on.
 */
using BravelandOnline.Core;
using System;
using System.Collections;

namespace BravelandOnline
{
	using UnityEngine;

	public class Shop2ChestFree : MonoBehaviour
	{
		public PPSpriteButton button;

		public PPTextMesh freeLabel;

		public PPTextMesh countLabel;

		public TimerGroup timer;

		public Shop2ChestResultPopup resultPopupPrototype;

		public ParticleReference effectAccent;

		private ChestFree _chest;

		/// <summary>
		/// True while the countdown shows instead of the free label, that is while no chest is
		/// available.
		/// </summary>
		private bool _showTimer;

		/// <summary>
		/// Last count drawn, so Update rewrites the label and button only when it changes.
		/// </summary>
		private int _count;

		private void Start()
		{
			this._chest = Player.current.chestFree;
			this._count = this._chest.count;
			this.countLabel.text = ((this._count <= 0) ? string.Empty : ("x" + this._count.ToString()));
			this.button.IsEnabled = (this._count > 0);
			this._showTimer = (this._chest.count == 0);
			this.timer.GetComponent<PPOpacityController>().opacity = (float)((!this._showTimer) ? 0 : 1);
			this.freeLabel.opacity = (float)((!this._showTimer) ? 1 : 0);
			if (this._showTimer)
			{
				this.timer.Set(this._chest.secondsToChest);
			}
			this.button.Tap = new Action<PPButtonBase>(this.OnTap);
		}

		private void Update()
		{
			int count = this._chest.count;
			// Counts above 0 show as "x3" and enable the button; 0 clears the text and disables
			// the button.
			if (this._count != count)
			{
				this._count = count;
				this.countLabel.text = ((count <= 0) ? string.Empty : ("x" + count.ToString()));
				this.button.IsEnabled = (count > 0);
			}
			bool flag = count == 0;
			if (this._showTimer != flag)
			{
				this._showTimer = flag;
				this.timer.GetComponent<PPOpacityController>().opacity = (float)((!this._showTimer) ? 0 : 1);
				this.freeLabel.opacity = (float)((!this._showTimer) ? 1 : 0);
			}
			// The countdown is rewritten every frame while no chest is available.
			if (flag)
			{
				this.timer.Set(this._chest.secondsToChest);
			}
		}

		public void UpdateAccent()
		{
			if (this._chest.count > 0)
			{
				this.effectAccent.Play();
			}
			else
			{
				this.HideAccent();
			}
		}

		public void HideAccent()
		{
			this.effectAccent.Stop();
			this.effectAccent.Clear();
		}

		private void OnTap(PPButtonBase button)
		{
			base.StartCoroutine(this.DoTap(button));
		}

		private IEnumerator DoTap(PPButtonBase button)
		{
			// Waits for Consume to finish before reading result and count.
			yield return base.StartCoroutine(this._chest.Consume());
			this.UpdateAccent();
			// A null result ends the tap with no popup and no save.
			if (this._chest.result == null)
			{
				yield break;
			}
			Shop2ChestResultPopup popup = (Shop2ChestResultPopup)Popup.Spawn(this.resultPopupPrototype);
			popup.onLevelUp = new Action(this.OnLevelUp);
			popup.results = this._chest.result;
			Player.current.Save(false);
			yield break;
		}

		private void OnLevelUp()
		{
			Shop2Popup componentInParent = base.GetComponentInParent<Shop2Popup>();
			if (componentInParent)
			{
				componentInParent.Close();
				// The shop is closed before its onLevelUp is invoked.
				if (componentInParent.onLevelUp != null)
				{
					componentInParent.onLevelUp();
				}
			}
		}
	}
}
