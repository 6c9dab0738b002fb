/*
 * Offers three starting factions; each button reports its faction through onFactionSelect, if one
 * is assigned, and then closes the popup. The academy button sends CreatureFaction.Northern.
 */
using System;
using RalteNex;
using UnityEngine;
using UnityEngine.Events;

namespace BravelandOnline
{
	public class StartSquadPopup : Popup {

		public PPButtonBase knightsButton;
		public PPButtonBase academyButton;
		public PPButtonBase piratesButton;
		public FactionSelectEvent onFactionSelect;

		protected override void OnConfigure ()
		{
			this.knightsButton.Tap = (PPButtonBase b) =>
			{
				if (this.onFactionSelect != null) {
					this.onFactionSelect.Invoke (CreatureFaction.Knights);
				}
				Close ();
			};
			this.academyButton.Tap = (PPButtonBase b) =>
			{
				if (this.onFactionSelect != null) {
					this.onFactionSelect.Invoke (CreatureFaction.Northern);
				}
				Close ();
			};
			this.piratesButton.Tap = (PPButtonBase b) =>
			{
				if (this.onFactionSelect != null) {
					this.onFactionSelect.Invoke (CreatureFaction.Pirates);
				}
				Close ();
			};
		}

		/// <summary>
		/// Unity serializes only this non-generic subclass, which lets listeners taking a faction
		/// be assigned in the inspector.
		/// </summary>
		[Serializable]
		public class FactionSelectEvent : UnityEvent<CreatureFaction>
		{
		}
	}
}
