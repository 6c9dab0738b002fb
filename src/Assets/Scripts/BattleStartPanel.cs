/*
 * Builds a panel of unit slots for the battle start screen and fills it from a slot callback.
 * Configure must run before Set, because it creates the _units array: it clones one unit per child
 * of unitsContainer and hooks each unit's tap back into the panel. Set then asks the callback
 * about every slot and sums the counts. A tap on a unit reaches the selected handler along with
 * the panel it came from.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;
using System.Runtime.Versioning;

using RalteNex;
using BravelandOnline.Core;

namespace BravelandOnline
{
	/// <summary>
	/// Returns true when the slot at index is occupied; Set reads config's creature and count only
	/// in that case.
	/// </summary>
	public delegate bool BattleStartPanelSlotDelegate(int index, out BattleSlotConfiguration config);

	public class BattleStartPanel : MonoBehaviour
	{
		public PPOpacityController opacityController;
		public Transform unitsContainer;
		public PPSprite enemySprite;
		public PPSprite leftButtonSprite;
		public PPSprite rightButtonSprite;
		public PPSprite presetPageSprite;
		public PPTextMesh presetPage;
		public PPSpriteButton leftButton;
		public PPSpriteButton rightButton;

		public Action<BattleStartPanel, BattleStartUnit> selected;

		public int totalUnitsCount { get; private set; }

		BattleStartUnit[] _units;
		bool _clickable;
		int _currentPage;

		public virtual void Configure( BattleStartUnit unitPrototype, bool clickable, bool isEnemy )
		{
			// A stored preset of 9 falls back to 0, and BattleStartPopup's arrows then keep it
			// between 0 and 8.
			Player.current.currentPreset = Player.current.currentPreset == 9 ? 0 : Player.current.currentPreset;

			// The slot count comes from the container's child anchors, not from any setting on the
			// panel.
			int slots = unitsContainer.childCount;
			_units = new BattleStartUnit[slots];
			_clickable = clickable;
			_currentPage = Player.current.currentPreset;

			if (presetPage != null) presetPage.text = "" + (_currentPage + 1);

			if (enemySprite != null) enemySprite.opacity = isEnemy ? 1f : 0f;
			if (leftButtonSprite != null) leftButtonSprite.opacity = isEnemy ? 0f : 1f;
			if (rightButtonSprite != null) rightButtonSprite.opacity = isEnemy ? 0f : 1f;
			if (presetPageSprite != null) presetPageSprite.opacity = presetPage.opacity = isEnemy ? 0f : 1f;

			for( int i = 0; i < slots; ++i )
			{
				BattleStartUnit unit = GameObject.Instantiate<BattleStartUnit>( unitPrototype );
				Transform t = unit.transform;
				t.parent = unitsContainer.GetChild(i);
				t.localPosition = Vector3.zero;
				t.localScale = Vector3.one;
				unit.opacityController.opacityController = opacityController;
				unit.selected = OnUnitSelected;
				unit.index = i;
				_units[i] = unit;
			}
		}

		public void Set(BattleStartPanelSlotDelegate slotDelegate)
		{
			// Reset before summing, so a panel whose callback reports no filled slots ends at 0,
			// which BattleStartPopup treats as an empty preset.
			totalUnitsCount = 0;
			BattleSlotConfiguration config;

			for (int i = 0; i < _units.Length; ++i)
			{
				CreatureMetadata creature = null;
				int count = 0;

				if (slotDelegate(_units[i].index, out config))
				{
					creature = config.creature;
					count = config.count;
					totalUnitsCount += count;
				}

				// Empty slots are still Set, with a null creature and count 0, so a slot emptied
				// by a preset change is redrawn too.
				_units[i].Set(creature, count, _clickable);
			}
		}

		public void UpdateSlots(Action<BattleStartUnit> a)
		{
			for (int i = 0; i < _units.Length; ++i)
			{
				a(_units[i]);
			}
		}

		void OnUnitSelected(BattleStartUnit unit)
		{
			if (selected != null)
			{
				selected(this, unit);
			}
		}
	}
}
