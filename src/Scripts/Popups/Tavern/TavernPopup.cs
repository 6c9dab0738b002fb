/*
 * Shows the creatures of one faction as a horizontal carousel of slots, laid out the same way as
 * the hero tavern. The faction defaults to the player's current one, and its unlocked creatures,
 * in order, become both the slots and factionCreatures. At most _slotCount slots are shown at a
 * time through SetScrollIndex. Refresh redraws every slot, and lockCount is exposed for the slots
 * to read.
 */
using UnityEngine;
using System.Collections.Generic;
using BravelandOnline;
using RalteNex;

namespace BravelandOnline
{
	public class TavernPopup : Popup
	{
		[SerializeField]
		private PPTextMesh _factionName;
		[SerializeField]
		private Transform _slotContainer;
		[SerializeField]
		private int _slotCount;
		[SerializeField]
		private float _slotSpacing;
		[SerializeField]
		private TavernPopupSlot _slotPrototype;
		[SerializeField]
		private PPSpriteButton _leftButton;
		[SerializeField]
		private PPSpriteButton _rightButton;
		[SerializeField]
		private PPButtonBase _closeButton;

		private List<TavernPopupSlot> _slots;
		private int _scrollIndex;
		private int _scrollIndexMax;
		private float _slotStart;
		[System.NonSerialized]
		public CreatureFaction faction;


		public int lockCount { get; set; }
		public List<CreatureMetadata> factionCreatures { get; private set; }

		public void Refresh () {
			for (int i = 0; i < _slots.Count; ++i) {
				_slots[i].Refresh();
			}
		}

		protected override void OnConfigure () {
			var player = Core.Player.current;
			if (faction == CreatureFaction.Unknown
			    && player.currentFaction != null)
				faction = player.currentFaction.faction;
			// The title comes from a localization key built from the faction name, for example
			// "Factions.Knights.Hero".
			this._factionName.text = Localization.GetMessage("Factions." + faction + ".Hero");
			var cl = this.factionCreatures = CreatureMetadata.GetUnlockedFromFactionOrdered(faction);
			_slotCount = Mathf.Min(_slotCount, cl.Count);
			_slotStart = -0.5f * (_slotCount - 1) * _slotSpacing;
			_scrollIndex = -1;
			// The maximum is zero when all creatures fit, and starting _scrollIndex at -1 keeps
			// the first SetScrollIndex call from being skipped.
			_scrollIndexMax = cl.Count - _slotCount;
			_slots = new List<TavernPopupSlot>(cl.Count);
			int scroll = 0;
			for (int i = 0; i < cl.Count; ++i)
			{
				var slot = Instantiate(this._slotPrototype);
				var t = slot.transform;
				t.parent = this._slotContainer;
				t.localPosition = Vector3.zero;
				t.localScale = Vector3.one;
				slot.popup = this;
				slot.creature = cl[i];
				slot.opacityController.opacity = 0;
				this._slots.Add(slot);

				// The start index follows the unbroken run of available creatures from index 1
				// onward, and entry 0 is not checked. If entries 1 and 2 are available and 3 is
				// not, scroll ends at 2, which SetScrollIndex then clamps.
				if (i == scroll + 1 && player.GetAvaliableUnit(cl[i].className) != null)
					scroll = i;
			}
			this.SetScrollIndex(scroll);

			this._leftButton.Tap = b =>
			{
				this.SetScrollIndex(this._scrollIndex - 1);
			};
			this._rightButton.Tap = b =>
			{
				this.SetScrollIndex(this._scrollIndex + 1);
			};
			this._closeButton.Tap = CloseHandler;
		}

		/// <summary>
		/// Hides slots outside the window by opacity and positions the visible ones from
		/// _slotStart; each arrow button disables at its end.
		/// </summary>
		void SetScrollIndex (int index)
		{
			index = Mathf.Clamp(index, 0, _scrollIndexMax);
			if (_scrollIndex == index)
				return;
			_scrollIndex = index;
			for (int i = 0; i < _slots.Count; ++i)
			{
				var s = _slots[i];
				if (i >= _scrollIndex && i < _scrollIndex + _slotCount)
				{
					s.opacityController.opacity = 1;
					s.transform.localPosition = new Vector3(_slotStart + (i - _scrollIndex) * _slotSpacing, 0, 0);
				}
				else
				{
					s.opacityController.opacity = 0;
				}
			}
			_leftButton.IsEnabled = index > 0;
			_rightButton.IsEnabled = index < _scrollIndexMax;
		}
	}
	
}
