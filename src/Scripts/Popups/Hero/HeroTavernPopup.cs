/*
 * Lets the player pick a hero for each faction from a horizontal carousel. Only factions that are
 * unlocked or already owned by the player get a slot, and at most _slotCount of them are visible
 * at once. The arrow buttons move the window through SetScrollIndex. Refresh updates the title and
 * every slot, and the slots call it after a hero purchase. Slots read lockCount to ignore recruit
 * taps while it is above zero.
 */
using UnityEngine;
using System.Collections.Generic;
using BravelandOnline;
using RalteNex;

namespace BravelandOnline
{
	public class HeroTavernPopup : Popup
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
		private HeroTavernPopupSlot _slotPrototype;
		[SerializeField]
		private PPSpriteButton _leftButton;
		[SerializeField]
		private PPSpriteButton _rightButton;
		[SerializeField]
		private PPButtonBase _closeButton;
    [SerializeField]
    private FactionInfoPopup popupPrototype;
		private List<HeroTavernPopupSlot> _slots;
		private int _scrollIndex;
		private int _scrollIndexMax;
		private float _slotStart;

		public int lockCount { get; set; }
		public void Refresh () {
      var player = Core.Player.current;
      var fac = CreatureFaction.Unknown;
      if (player.currentFaction != null)
        fac = player.currentFaction.faction;

      // Tables.Factions is indexed by the enum value, so with no current faction the Unknown entry
      // supplies the name.
      this._factionName.text = Core.Tables.Factions[(int)fac].GetHeroName();

			for (int i = 0; i < _slots.Count; ++i) {
				_slots[i].Refresh();
			}
		}

		protected override void OnConfigure () {
			var player = Core.Player.current;
			var faction = CreatureFaction.Unknown;
			if (player.currentFaction != null)
				faction = player.currentFaction.faction;
      this._factionName.text = Core.Tables.Factions[(int)faction].GetHeroName();

			var factions = CreatureMetadata.AvailableFactions;
			int ac = 0;
			// Counts the factions that pass the same filter as the slot loop below, so ac equals
			// the number of slots created.
			for (int i = 0; i < factions.Length; ++i)
			{
				if (!Core.Tables.IsFactionUnlockedForPlayer(factions[i]) && Core.Player.current.GetFaction(factions[i]) == null) {
					continue;
				}
				ac++;
			}
			_slotCount = Mathf.Min(_slotCount, ac);
			// The offsets of the visible window are centered on zero; for example, 3 slots at
			// spacing 200 sit at -200, 0 and 200.
			_slotStart = -0.5f * (_slotCount - 1) * _slotSpacing;
			// Starting at -1 ensures the first SetScrollIndex call is not skipped as unchanged.
			_scrollIndex = -1;
			_scrollIndexMax = ac - _slotCount;
			_slots = new List<HeroTavernPopupSlot>(factions.Length);
			int scroll = 0;
			for (int i = 0; i < factions.Length; ++i)
			{
        if (!Core.Tables.IsFactionUnlockedForPlayer(factions[i]) && Core.Player.current.GetFaction(factions[i]) == null) {
          continue;
        }
				var slot = Instantiate(this._slotPrototype);
				var t = slot.transform;
				t.parent = this._slotContainer;
				t.localPosition = Vector3.zero;
				t.localScale = Vector3.one;
				slot.popup = this;
				slot.faction = factions[i];
				slot.opacityController.opacity = 0;
        // The lambda captures this iteration's slot, so each help button opens the faction info
        // popup for its own faction.
        slot.help.Tap = (PPButtonBase b) =>
        {
          var p = (FactionInfoPopup)Spawn(popupPrototype);
          p.faction = slot.faction;
        };
				this._slots.Add(slot);
      }
      // The carousel opens at index 2, clamped to the valid range; with 4 slots and 3 visible the
      // maximum is 1, so it opens at 1.
      scroll = 2;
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
		/// Slots outside the window stay instantiated but are hidden by opacity. Visible slots are
		/// placed by their offset from the window start, and each arrow button disables at its end.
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
