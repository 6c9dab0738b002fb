/*
 * Army part of Player, covering factions, owned units, squad presets, spells, items and equipment
 * slots. A preset is an array of unit class names, and a slot counts only while the player owns a
 * unit of that name. Changes fire onUnitsPickedChanged, onUnitsCountChanged, onItemsChanged or
 * onItemUpgraded. Attribute values are recomputed on each request from the level table plus the
 * equipped items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace BravelandOnline.Core
{
	// Factions, units and the picked squads, spells, skins and items.
	public partial class Player
	{
		/// <summary>
		/// Gives this class setters for amount, level and enchants, so outside code only reads item
		/// data while Player changes it.
		/// </summary>
		class ItemData : PlayerItemData
		{
			public ItemData(Item item, int amount, int level)
			{
				this.item = item;
				_amount = amount;
				_level = level;
			}

			public void SetAmount(int amount) { _amount = amount; }
			public void SetLevel(int level) { _level = level; }
			public PlayerItemEnchantData[] enchants { get { return enchantData; } set { enchantData = value; } }
		}

		class SpellData : PlayerSpellData
		{
			public SpellData(string name, int sliceCount) : base(name, sliceCount) { }
		}

		public const int SquadSize = 5;
		public const int PresetCount = 9;

		readonly List<PlayerFactionData> _factions = new List<PlayerFactionData>();
		readonly List<PlayerUnitData> _units = new List<PlayerUnitData>();
		readonly List<ItemData> _items = new List<ItemData>();
		/// <summary>
		/// There is one entry per Tables.ItemSlots element, and Array.IndexOf on that table maps a
		/// slot to its index.
		/// </summary>
		readonly ItemData[] _equipped = new ItemData[Tables.ItemSlots.Length];
		readonly List<SpellData> _spells = new List<SpellData>();
		/// <summary>
		/// Indexed by preset, then squad slot; a null entry is an empty slot.
		/// </summary>
		string[][] _presets;
		int _currentPreset;
		float _enchantCooldown;
		long _enchantTimestamp;

		public ReadOnlyCollection<PlayerFactionData> factions { get; private set; }
		public ReadOnlyCollection<PlayerUnitData> unitsAvailable { get; private set; }
		public PlayerFactionData currentFaction { get; private set; }
		/// <summary>
		/// Only adding a new spell adds to it; updating an existing spell's slices leaves it
		/// unchanged.
		/// </summary>
		public int allCountSlice { get; set; }

		public CreatureFaction faction { get { return currentFaction != null ? currentFaction.faction : CreatureFaction.Unknown; } }
		public string skinId { get { return currentFaction != null ? currentFaction.currentSkinId : null; } }
		public IReadOnlyList<PlayerSpellData> spells { get { return _spells; } }

		public int currentPreset
		{
			get { return _currentPreset; }
			set
			{
				// Out-of-range values clamp, e.g. 12 becomes 8, and no event fires when the value
				// is unchanged.
				value = Mathf.Clamp(value, 0, PresetCount - 1);
				if (value == _currentPreset)
					return;
				_currentPreset = value;
				onUnitsPickedChanged.Fire(this);
			}
		}

		public PlayerFactionData GetFaction(CreatureFaction faction)
		{
			for (int i = 0; i < _factions.Count; i++)
				if (_factions[i].faction == faction)
					return _factions[i];
			return null;
		}

		// Opens a faction for the player (with its hero when bought) and gives what it starts with.
		public PlayerFactionData AddFaction(CreatureFaction faction, bool isBought = false)
		{
			var data = GetFaction(faction);
			if (data == null)
			{
				// The first faction ever added becomes the current one.
				_factions.Add(data = new PlayerFactionData(faction));
				if (currentFaction == null)
					currentFaction = data;
			}
			if (isBought)
				data.isBought = true;
			// Activate runs for already owned factions too, so repeated calls reach it every time.
			data.Activate();
			return data;
		}

		public void ChangeFaction(CreatureFaction faction)
		{
			var data = GetFaction(faction);
			// Unknown factions and the current one are ignored without an event.
			if (data == null || data == currentFaction)
				return;
			currentFaction = data;
			onUnitsPickedChanged.Fire(this);
		}

		// Opens the factions the level (and the server's keys) unlock, their heroes for hire, and activates them all.
		public void RefreshFactions()
		{
			foreach (var faction in CreatureMetadata.AvailableFactions)
				if (GetFaction(faction) == null && Tables.IsFactionUnlockedForPlayer(faction))
					AddFaction(faction);
			for (int i = 0; i < _factions.Count; i++)
				_factions[i].Activate();
			// The first owned faction becomes current only if none was chosen before.
			if (currentFaction == null && _factions.Count > 0)
				currentFaction = _factions[0];
		}

		public bool HasSkin(SkinMetadata skin)
		{
			var data = skin != null ? GetFaction(skin.faction) : null;
			return data != null && data.HasSkin(skin);
		}

		public bool AddSkin(SkinMetadata skin)
		{
			var data = skin != null ? GetFaction(skin.faction) : null;
			return data != null && data.AddSkin(skin);
		}

		public void ChangeCurrentSkin(SkinMetadata skin)
		{
			var data = skin != null ? GetFaction(skin.faction) : null;
			if (data != null)
				data.ChangeSkin(skin);
		}

		public PlayerUnitData GetAvaliableUnit(string name)
		{
			for (int i = 0; i < _units.Count; i++)
				if (_units[i].name == name)
					return _units[i];
			return null;
		}

		// Adds units; gifted ones come back from a clan gift that failed.
		public void AddUnits(CreatureMetadata creature, int amount, bool gifted = false)
		{
			// Unity's bool conversion rejects missing metadata; zero or negative amounts change
			// nothing.
			if (!creature || amount <= 0)
				return;
			var unit = GetAvaliableUnit(creature.className);
			if (unit == null)
				_units.Add(unit = new PlayerUnitData(creature.className, 0));
			unit.amount += amount;
			// The gifted count drops by the returned amount, floored at zero: 3 gifted and 5
			// returned gives 0.
			if (gifted)
				unit.giftedAmount = Mathf.Max(0, unit.giftedAmount - amount);
			onUnitsCountChanged.Fire(this, new PlayerUnitsCountChangedEventData(unit, amount));
		}

		public bool GiftUnits(CreatureMetadata creature, int amount)
		{
			var unit = creature ? GetAvaliableUnit(creature.className) : null;
			// Gifting needs enough owned units; they move from amount into giftedAmount rather
			// than vanishing.
			if (unit == null || amount <= 0 || unit.amount < amount)
				return false;
			unit.amount -= amount;
			unit.giftedAmount += amount;
			onUnitsCountChanged.Fire(this, new PlayerUnitsCountChangedEventData(unit, -amount));
			return true;
		}

		public PlayerUnitData GetPickedUnit(int index)
		{
			int morale;
			return GetPickedUnit(index, out morale);
		}

		// The unit in a slot of the squad (the current preset unless one is named), with its morale there.
		public PlayerUnitData GetPickedUnit(int index, out int morale, int preset = -1)
		{
			morale = 0;
			// A negative preset means the current one; only the upper bound is checked here.
			if (preset >= PresetCount)
				return null;
			var squad = _presets[preset < 0 ? _currentPreset : preset];
			// Out-of-range or empty slots, and names the player no longer owns, return null with
			// morale 0.
			if (index < 0 || index >= squad.Length)
				return null;
			var unit = GetAvaliableUnit(squad[index]);
			if (unit == null)
				return null;
			var morales = new int[squad.Length];
			// Morale depends on the whole squad, so it is worked out for every slot and only this
			// slot's value is kept.
			CreatureMetadata.CalculateMorale(faction, squad, (i, set) => CreatureMetadata.Find(((string[])set)[i]), morales);
			morale = morales[index];
			return unit;
		}

		public int GetPickedUnitCount()
		{
			int count = 0;
			// Each slot check recomputes the squad's morale, since it goes through the morale
			// overload.
			for (int i = 0; i < SquadSize; i++)
				if (GetPickedUnit(i) != null)
					count++;
			return count;
		}

		public bool AddUnitToSquad(CreatureMetadata creature)
		{
			var squad = _presets[_currentPreset];
			// A unit already in the squad, or one not owned, is rejected.
			if (!creature || GetAvaliableUnit(creature.className) == null || Array.IndexOf(squad, creature.className) >= 0)
				return false;
			for (int i = 0; i < squad.Length; i++)
			{
				// A slot counts as free when it is null or names an unowned unit, so such a name
				// is overwritten.
				if (GetAvaliableUnit(squad[i]) == null)
				{
					squad[i] = creature.className;
					onUnitsPickedChanged.Fire(this);
					return true;
				}
			}
			return false;
		}

		public void RemoveUnitFromSquad(string name)
		{
			var squad = _presets[_currentPreset];
			int i = Array.IndexOf(squad, name);
			if (i < 0)
				return;
			// Only the first slot with the name is cleared.
			squad[i] = null;
			onUnitsPickedChanged.Fire(this);
		}

		// Total leadership of the units the player has.
		public float CalculateTotalStrengthArmy()
		{
			float total = 0;
			for (int i = 0; i < _units.Count; i++)
			{
				var m = CreatureMetadata.Find(_units[i].name);
				if (m)
					total += m.leadership * _units[i].amount;
			}
			return total;
		}

		public PlayerSpellData GetAvailableSpellNew(string name)
		{
			for (int i = 0; i < _spells.Count; i++)
				if (_spells[i].name == name)
					return _spells[i];
			return null;
		}

		public void AddSpellNew(string name, int sliceCount)
		{
			var spell = GetAvailableSpellNew(name);
			if (spell != null)
			{
				// Existing spells only update their slices.
				spell.UpdateSlice(sliceCount);
				return;
			}
			_spells.Add(new SpellData(name, sliceCount));
			allCountSlice += sliceCount;
		}

		IPlayerSpellData ISpellProvider.GetAvailableSpell(string name)
		{
			return GetAvailableSpellNew(name);
		}

		public string[][] GetSpellNames()
		{
			// The faction's enum value is the index into Tables.Factions.
			return Tables.Factions[(int)faction].spellsName;
		}

		public PlayerItemData GetItem(Item item)
		{
			for (int i = 0; i < _items.Count; i++)
				if (_items[i].item == item)
					return _items[i];
			return null;
		}

		public bool HasItem(Item item)
		{
			return GetItem(item) != null;
		}

		public PlayerItemData AddItem(Item item, int amount = 1)
		{
			if (!item || amount <= 0)
				return null;
			// The list holds only ItemData, so the cast succeeds.
			var data = (ItemData)GetItem(item);
			if (data == null)
				_items.Add(data = new ItemData(item, 0, 0));
			data.SetAmount(data.amount + amount);
			// This counter and _itemsSpent are tallies kept separately from the current amounts.
			_itemsEarned += amount;
			onItemsChanged.Fire(this, data);
			return data;
		}

		public bool SpendItem(Item item, int amount)
		{
			var data = (ItemData)GetItem(item);
			if (data == null || amount <= 0 || data.amount < amount)
				return false;
			data.SetAmount(data.amount - amount);
			_itemsSpent += amount;
			// An item used up is removed from the list and taken out of any slot it filled.
			if (data.amount == 0)
			{
				_items.Remove(data);
				int slot = Array.IndexOf(_equipped, data);
				if (slot >= 0)
					_equipped[slot] = null;
			}
			onItemsChanged.Fire(this, data);
			return true;
		}

		public void UpgradeItem(PlayerItemData itemData)
		{
			var data = itemData as ItemData;
			// Levels stop at the item's upgradeLevels; unknown data is ignored.
			if (data == null || !_items.Contains(data) || data.level >= data.item.upgradeLevels)
				return;
			data.SetLevel(data.level + 1);
			onItemUpgraded.Fire(this, data);
		}

		public PlayerItemData GetEquippedItem(PlayerItemSlot slot)
		{
			return _equipped[Array.IndexOf(Tables.ItemSlots, slot)];
		}

		IPlayerItemData IItemProvider.GetEquippedItem(PlayerItemSlot slot)
		{
			return GetEquippedItem(slot);
		}

		public void SetEquippedItem(PlayerItemSlot slot, PlayerItemData itemData)
		{
			var data = itemData as ItemData;
			// Null clears the slot; an item not owned or made for another slot is refused with no
			// event.
			if (data != null && (!_items.Contains(data) || data.item.slot != slot))
				return;
			_equipped[Array.IndexOf(Tables.ItemSlots, slot)] = data;
			onItemsChanged.Fire(this, data);
		}

		public bool GetItemsEnchantCooldown(out float timeLeft, out long timestamp)
		{
			timeLeft = _enchantCooldown;
			timestamp = _enchantTimestamp;
			// The result is true while the remaining time is above zero; the timestamp is returned
			// unchanged.
			return _enchantCooldown > 0;
		}

		public void SetItemsEnchantCooldown(float timeLeft, long timestamp)
		{
			_enchantCooldown = Mathf.Max(0f, timeLeft);
			_enchantTimestamp = timestamp;
		}

		// The random key for drops of items of one level and recipe type.
		public int GetNumSeedItem(int minLevel, int type)
		{
			// For example, minLevel 3 and type 2 give 100 + 48 + 2 = 150.
			return 100 + minLevel * 16 + type;
		}

		public int GetAttributeValue(PlayerAttribute attr)
		{
			int i = Array.IndexOf(Tables.PlayerAttributes, attr);
			if (i < 0)
				return 0;
			// Every attribute is computed so that one of them can be picked out.
			var values = new int[Tables.PlayerAttributes.Length];
			CalculateAttributesValues(this, values);
			return values[i];
		}

		public int GetLeadership(CreatureProfession profession)
		{
			return GetAttributeValue(CreatureMetadata.LeadershipAttributes[(int)profession]);
		}

		// Leadership from the level, for every profession, plus what the equipped items add.
		public static void CalculateAttributesValues(IPlayerProvider player, int[] attributes)
		{
			// The level is clamped to 1 through the table's last index, so level 0 reads row 1.
			int level = Mathf.Clamp(player.level, 1, Tables.Levels.Length - 1);
			for (int i = 0; i < attributes.Length; i++)
				attributes[i] = Tables.Levels[level].Leadership;
			for (int s = 0; s < Tables.ItemSlots.Length; s++)
			{
				var data = player.GetEquippedItem(Tables.ItemSlots[s]);
				if (data == null || !data.item || data.item.attributes == null)
					continue;
				for (int a = 0; a < data.item.attributes.Length; a++)
				{
					// Item attributes that are not in Tables.PlayerAttributes add nothing.
					int i = Array.IndexOf(Tables.PlayerAttributes, data.item.attributes[a].attribute);
					if (i >= 0)
						attributes[i] += data.item.GetValueAttributes(a, data, data.level);
				}
			}
		}
	}
}
