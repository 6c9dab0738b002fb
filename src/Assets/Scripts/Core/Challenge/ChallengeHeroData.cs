/*
 * Supplies a hero for challenge battles through the player, spell and item provider interfaces:
 * level, runes, attributes and equipped items come from the current Player, while faction, skin
 * and spells come from this object's own fields.
 */
using BravelandOnline.Core;
using LitJson;
using PPTech;
using RalteNex;

namespace BravelandOnline
{
	public class ChallengeHeroData : IPlayerProvider, ISpellProvider, IItemProvider
	{
		public DungeonData dataPlayer;
		public string effects;
		public string skinId;
		public float coeffGold;
		public int indexFactions;
		public IPlayerSpellData[] spell;

		public int level
		{
			get
			{
				return GlobalSingleton<Core.Player>.current.level;
			}
		}

		public CreatureFaction faction
		{
			get
			{
				return (CreatureFaction) indexFactions;
			}
		}

		public int runes
		{
			get
			{
				return GlobalSingleton<Core.Player>.current.runes;
			}
		}
		
		string IPlayerProvider.skinId
		{
			get
			{
				return skinId;
			}
		}
		
		public int GetAttributeValue(PlayerAttribute attr)
		{
			return GlobalSingleton<Core.Player>.current.GetAttributeValue(attr);
		}
		
		/// <summary>
		/// Linear search by name; skips null entries and returns null when spell is null or nothing
		/// matches.
		/// </summary>
		public IPlayerSpellData GetAvailableSpell(string name)
		{
			if(spell == null)
				return null;
			for(int i=0; i < spell.Length; ++i)
			{
				if(spell[i] != null && spell[i].name == name)
					return spell[i];
			}
			return null;
		}
		
		public IPlayerItemData GetEquippedItem(PlayerItemSlot slot)
		{
			return GlobalSingleton<Core.Player>.current.GetEquippedItem(slot);
		}

		/// <summary>
		/// indexFactions selects the row in Tables.Factions.
		/// </summary>
		public string[][] GetSpellNames()
		{
			return Core.Tables.Factions[indexFactions].spellsName;
		}
	}
}
