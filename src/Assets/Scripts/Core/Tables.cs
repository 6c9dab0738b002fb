/*
 * Loads the game's static tables once, in the static constructor, from the JSON in the Data/Tables
 * text asset. Each table goes into a public static array, list or dictionary. The lookup helpers
 * below query those tables. The weighted generators draw from the player's random sequence with
 * key 4, and the chest-resource helpers apply and log their results through Chest. Code elsewhere
 * indexes Factions by the CreatureFaction value, so the order of the factions table must follow
 * that enum.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline.Core
{
	// Static game data, read once from the text asset Data/Tables.
	public static partial class Tables
	{
		public enum AmuletKind { Wood, Iron, Bronze, Silver, Gold }

		public enum ResourceRareness { Common, Rare, Elite, Legend, Event }

		/// <summary>
		/// A struct, so an element taken from ItemResources is a copy of it.
		/// </summary>
		public struct ItemResourceInfo
		{
			public string Id;
			public string Icon;
			public float iconScale;
			public ResourceRareness Rareness;
			public int DiamondCost;
			public bool NotForPurchase;

			public string GetTitle() { return Localization.GetMessage("ItemResources." + Id + ".Title"); }
		}

		public class LevelInfo
		{
			public int XP;
			public int Leadership;
			public string Message;
			public string SpecialButton;
			public bool skipCity;
		}

		public class FactionSpecialSpellInfo
		{
			public string id;
			public int cooldown;
			public int initialCooldown;
		}

		public partial class FactionInfo
		{
			public CreatureFaction Id;
			/// <summary>
			/// The position in the factions table, set after loading and used to break ties when
			/// sorting.
			/// </summary>
			public int index;
			public int diamondCost;
			public int MinLevel;
			public string startSpell;
			public string HeroSprite;
			public string unlockKey;
			public FactionSpecialSpellInfo heroAbility;
			public string[][] spellsName;

			public string GetTitleNominative() { return Localization.GetMessage("Factions." + Id + ".Nominative"); }
			public string GetTitleGenitive() { return Localization.GetMessage("Factions." + Id + ".Genitive"); }
			public string GetHeroName() { return Localization.GetMessage("Factions." + Id + ".Hero"); }
			public PPSpriteBundle GetHeroSpriteBundle() { return PPSpriteBundle.Load("Heroes"); }

			/// <summary>
			/// True if any of the spell lists contains the name.
			/// </summary>
			public bool HasSpells(string name)
			{
				for (int i = 0; i < spellsName.Length; i++)
					if (Array.IndexOf(spellsName[i], name) >= 0)
						return true;
				return false;
			}
		}

		public class LeagueInfo
		{
			public int RatingMin;
			public int GoldMin;
			public int GoldMax;
			public int DiamondsMin;
			public int DiamondsMax;
			public string Arena;
			public string Id;

			public string GetLocalizedTitle() { return Localization.GetMessage("Leagues." + Id + ".Title"); }
		}

		public class ChestResourcesType
		{
			public string id;
			public int countSlots;

			public string GetTitle() { return Localization.GetMessage("ChestResources." + id + ".Title"); }
			public PPSpriteBundle GetSpriteBundle() { return PPSpriteBundle.Load("CommonUI"); }
			public string GetIconSprite() { return "chest_resources_" + id.ToLowerInvariant(); }
		}

		public class AttributeInfo
		{
			public PlayerAttribute attribute;
			public string Icon;

			public string GetLocalizedTitle() { return Localization.GetMessage("Attributes." + attribute + ".Title"); }
			public string GetLocalizedDescription() { return Localization.GetMessage("Attributes." + attribute + ".Description"); }
		}

		public class BattleDangerInfo
		{
			public float factor;
			public string icon;
		}

		public static readonly AmuletKind[] allAmuletKind = { AmuletKind.Wood, AmuletKind.Iron, AmuletKind.Bronze, AmuletKind.Silver, AmuletKind.Gold };
		public static readonly PlayerItemSlot[] ItemSlots = { PlayerItemSlot.Weapon, PlayerItemSlot.Armor, PlayerItemSlot.Belt, PlayerItemSlot.Boots, PlayerItemSlot.Amulet, PlayerItemSlot.Ring };
		public static readonly PlayerAttribute[] PlayerAttributes = { PlayerAttribute.LeadershipArchers, PlayerAttribute.LeadershipDefenders, PlayerAttribute.LeadershipMages, PlayerAttribute.LeadershipWarriors, PlayerAttribute.LeadershipBase };
		public static readonly CreatureFaction[] lightFactions = { CreatureFaction.Knights, CreatureFaction.Academy, CreatureFaction.Northern, CreatureFaction.Elves, CreatureFaction.Dwarf };
		public static readonly CreatureFaction[] darkFactions = { CreatureFaction.Pirates, CreatureFaction.Rogues, CreatureFaction.Undead, CreatureFaction.Orcs, CreatureFaction.Demons };
		public static readonly CraftingRecipeType[] allowGreatItems = { CraftingRecipeType.Weapon, CraftingRecipeType.Armor };
		/// <summary>
		/// Invariant formatting, so numbers read and print the same under any device culture.
		/// </summary>
		public static readonly NumberFormatInfo NumberFormat = CultureInfo.InvariantCulture.NumberFormat;
		public static readonly TimeSpan AdventureCooldown = TimeSpan.FromHours(1);
		public static readonly Color[] ClansColorRole = { Color.gray, Color.red, Color.white, Color.blue, Color.magenta };

		public const int CountAmuletForUpgrade = 3;
		public const int CountRingForUpgrade = 3;

		public static LevelInfo[] Levels;
		public static FactionInfo[] Factions;
		public static ItemResourceInfo[] ItemResources;
		public static LeagueInfo[] Leagues;
		public static ChestResourcesType[] ChestResourcesTypes;
		public static AttributeInfo[] Attributes;
		public static BattleDangerInfo[] BattleDanger;
		public static string[] allRingKind;
		public static string[] CityMusic;
		public static string[][] AvailableChestDuelsResources;
		public static int[][] AmuletAttributesValue;
		public static int[] RingAttributesValue;
		public static int[][] UnitPlacement;
		public static int[] WeightBerserkMode;
		public static float[] TaskCooldown;
		public static float[] StoreUnitCoefBase;
		public static float[] StoreUnitCoefInc;
		public static string[] SpellsEnemyNonTarget;
		public static string[] SpellsAllyNonTarget;
		public static List<string> OfflineCreatures;
		public static Dictionary<string, List<string>> CreatureGroups;
		public static Dictionary<string, string[]> CreatureImmunities;
		public static Dictionary<string, Vector3> faceLocation;
		/// <summary>
		/// Timer cost tables stored as flat pairs: a minute limit followed by a diamond cost.
		/// TimerCost reads them.
		/// </summary>
		static int[] s_timerUnlockCost;
		static int[] s_timerUnlockCostDuel;

		static Tables()
		{
			// Runs before the first access to any member of Tables. Any missing section or wrong
			// type makes the type fail to load.
			var root = (JObject)JValue.FromJson(Resources.Load<TextAsset>("Data/Tables").text);

			Levels = Read(root.Array("levels"), j => new LevelInfo
			{
				XP = j.Int("xp"),
				Leadership = j.Int("leadership"),
				Message = j.String("message"),
				SpecialButton = j.String("specialButton"),
				skipCity = j.Bool("skipCity"),
			});
			Factions = Read(root.Array("factions"), j => new FactionInfo
			{
				Id = (CreatureFaction)Enum.Parse(typeof(CreatureFaction), j.String("id")),
				diamondCost = j.Int("diamondCost"),
				MinLevel = j.Int("minLevel"),
				startSpell = j.String("startSpell"),
				HeroSprite = j.String("heroSprite"),
				unlockKey = j.String("unlockKey"),
				heroAbility = new FactionSpecialSpellInfo
				{
					id = j.Object("heroAbility").String("id"),
					cooldown = j.Object("heroAbility").Int("cooldown"),
					initialCooldown = j.Object("heroAbility").Int("initialCooldown"),
				},
				spellsName = Read(j.Array("spells"), t => ((JArray)t).ToStringArray()),
			});
			// Indexes match positions in the factions table, which the sort in GetSortedFactions
			// relies on.
			for (int i = 0; i < Factions.Length; i++)
				Factions[i].index = i;
			ItemResources = Read(root.Array("itemResources"), j => new ItemResourceInfo
			{
				Id = j.String("id"),
				Icon = j.String("icon"),
				iconScale = j.Float("iconScale", 1f),
				Rareness = (ResourceRareness)Enum.Parse(typeof(ResourceRareness), j.String("rareness")),
				DiamondCost = j.Int("diamondCost"),
				NotForPurchase = j.Bool("notForPurchase"),
			});
			Leagues = Read(root.Array("leagues"), j => new LeagueInfo
			{
				Id = j.String("id"),
				RatingMin = j.Int("ratingMin"),
				GoldMin = j.Int("goldMin"),
				GoldMax = j.Int("goldMax"),
				DiamondsMin = j.Int("diamondsMin"),
				DiamondsMax = j.Int("diamondsMax"),
				Arena = j.String("arena"),
			});
			ChestResourcesTypes = Read(root.Array("chestResources"), j => new ChestResourcesType { id = j.String("id"), countSlots = j.Int("countSlots") });
			Attributes = Read(root.Array("attributes"), j => new AttributeInfo
			{
				attribute = (PlayerAttribute)Enum.Parse(typeof(PlayerAttribute), j.String("id")),
				Icon = j.String("icon"),
			});
			BattleDanger = Read(root.Array("battleDanger"), j => new BattleDangerInfo { factor = j.Float("factor"), icon = j.String("icon") });
			allRingKind = root.Array("ringKinds").ToStringArray();
			CityMusic = root.Array("cityMusic").ToStringArray();
			AvailableChestDuelsResources = Read(root.Array("chestDuelsResources"), j => ((JArray)j).ToStringArray());
			AmuletAttributesValue = Read(root.Array("amuletAttributes"), j => Read((JArray)j, v => v.Int()));
			RingAttributesValue = Read(root.Array("ringAttributes"), j => j.Int());
			UnitPlacement = Read(root.Array("unitPlacement"), j => Read((JArray)j, v => v.Int()));
			WeightBerserkMode = Read(root.Array("weightBerserkMode"), j => j.Int());
			TaskCooldown = Read(root.Array("taskCooldown"), j => j.Float());
			StoreUnitCoefBase = Read(root.Array("storeUnitCoefBase"), j => j.Float());
			StoreUnitCoefInc = Read(root.Array("storeUnitCoefInc"), j => j.Float());
			s_timerUnlockCost = Read(root.Array("timerUnlockCost"), j => j.Int());
			s_timerUnlockCostDuel = Read(root.Array("timerUnlockCostDuel"), j => j.Int());
			SpellsEnemyNonTarget = root.Array("spellsEnemyNonTarget").ToStringArray();
			SpellsAllyNonTarget = root.Array("spellsAllyNonTarget").ToStringArray();
			OfflineCreatures = new List<string>(root.Array("offlineCreatures").ToStringArray());
			CreatureGroups = new Dictionary<string, List<string>>();
			foreach (var kv in root.Object("creatureGroups"))
				CreatureGroups[kv.Key] = new List<string>(((JArray)kv.Value).ToStringArray());
			CreatureImmunities = new Dictionary<string, string[]>();
			foreach (var kv in root.Object("creatureImmunities"))
				CreatureImmunities[kv.Key] = ((JArray)kv.Value).ToStringArray();
			faceLocation = new Dictionary<string, Vector3>();
			foreach (var kv in root.Object("faceLocation"))
				faceLocation[kv.Key] = new Vector3(((JArray)kv.Value)[0].Float(), ((JArray)kv.Value)[1].Float(), ((JArray)kv.Value)[2].Float());
		}

		/// <summary>
		/// Turns each JSON element into a T through the read function, keeping the order of the
		/// array.
		/// </summary>
		static T[] Read<T>(JArray array, Func<JValue, T> read)
		{
			var result = new T[array.Count];
			for (int i = 0; i < result.Length; i++)
				result[i] = read(array[i]);
			return result;
		}

		public static int FindItemResourceIndex(string id)
		{
			for (int i = 0; i < ItemResources.Length; i++)
				if (ItemResources[i].Id == id)
					return i;
			// -1 when no resource has that id.
			return -1;
		}

		// The first resource of that rareness.
		public static int FindItemResourceRareness(ResourceRareness rareness)
		{
			for (int i = 0; i < ItemResources.Length; i++)
				if (ItemResources[i].Rareness == rareness)
					return i;
			return -1;
		}

		/// <summary>
		/// Returns the last league whose RatingMin the rating reaches, and 0 if none does. Entry 0
		/// is never tested. With minimums 0, 100 and 300, a rating of 250 gives league 1.
		/// </summary>
		public static int GetPlayerLeague(int rating)
		{
			int league = 0;
			for (int i = 1; i < Leagues.Length; i++)
				if (rating >= Leagues[i].RatingMin)
					league = i;
			return league;
		}

		public static bool IsFactionUnlockedForPlayer(CreatureFaction faction)
		{
			var info = Factions[(int)faction];
			var player = GlobalSingleton<Player>.current;
			// unlockKey is optional. When it is set, the player's cached vars must also have that
			// flag on.
			return faction != CreatureFaction.Unknown && player.level >= info.MinLevel
				&& (string.IsNullOrEmpty(info.unlockKey) || player.cache.vars.Bool(info.unlockKey));
		}

		// Factions the player may play, in order of the level that opens them.
		public static FactionInfo[] GetSortedFactions()
		{
			var list = new List<FactionInfo>(Factions);
			// Unknown is taken out by its enum value, so it does not take part in the sort, then
			// put back first.
			list.RemoveAt((int)CreatureFaction.Unknown);
			list.Sort((a, b) => a.MinLevel != b.MinLevel ? a.MinLevel - b.MinLevel : a.index - b.index);
			list.Insert(0, Factions[(int)CreatureFaction.Unknown]);
			return list.ToArray();
		}

		// Diamonds that skip a timer of so many minutes.
		public static int GetTimerUnlockCost(int minutes)
		{
			return TimerCost(s_timerUnlockCost, minutes);
		}

		public static int GetTimerUnlockCostDuel(int minutes)
		{
			return TimerCost(s_timerUnlockCostDuel, minutes);
		}

		// Table of [minutes, diamonds] steps: the cost of the first step that covers the time.
		static int TimerCost(int[] steps, int minutes)
		{
			// A timer of zero or fewer minutes costs nothing.
			if (minutes <= 0)
				return 0;
			for (int i = 0; i + 1 < steps.Length; i += 2)
				if (minutes <= steps[i])
					return steps[i + 1];
			// Past the last limit, the last entry of the array is the cost. With pairs 60,5 and
			// 240,15, a timer of 100 minutes costs 15 and one of 500 costs 15.
			return steps[steps.Length - 1];
		}

		// Picked squad slots in the order a shop shows them: the slots as they stand.
		public static int GetUnitSlotForDisplayOrder(int index)
		{
			return index;
		}

		public static CreatureMetadata GenerateOfflineCreature()
		{
			var player = GlobalSingleton<Player>.current;
			var list = CreatureMetadata.FindFilterSortUnlocked(c => OfflineCreatures.Contains(c.className) && c.minLevel <= player.level, null);
			// Returns null when no listed creature is open at the player's level.
			return list.Count == 0 ? null : list[player.GetRandomValue(4, 0, list.Count)];
		}

		// A creature of the player's factions for a bundle slot, weighted by the offer's rareness weights.
		public static CreatureMetadata GetPlayerCreatureBundleSlot(out int amount, JObject obj)
		{
			var player = GlobalSingleton<Player>.current;
			// The upper bound is amountMax + 1, so amountMax itself can be rolled. The defaults
			// are 1 and 2.
			amount = player.GetRandomValue(4, obj.Int("amountMin", 1), obj.Int("amountMax", 2) + 1);
			var weights = obj.Array("weights");
			var list = CreatureMetadata.FindFilterSortUnlocked(c => player.GetFaction(c.faction) != null && c.minLevel <= player.level
				&& (weights == null || (int)c.rareness < weights.Count && weights[(int)c.rareness].Int() > 0), null);
			if (list.Count == 0)
				return null;
			int total = 0;
			for (int i = 0; i < list.Count; i++)
				total += weights == null ? 1 : weights[(int)list[i].rareness].Int();
			int roll = player.GetRandomValue(4, 0, total);
			for (int i = 0; i < list.Count; i++)
			{
				// Each creature takes a band of rolls as wide as its weight. With weights 5 and 2,
				// commons A and B and rare C give a total of 12. A roll of 11 goes 6, then 1, then
				// -1, so C is picked.
				roll -= weights == null ? 1 : weights[(int)list[i].rareness].Int();
				if (roll < 0)
					return list[i];
			}
			// Reached only if the roll passes every band, and then gives the last creature.
			return list[list.Count - 1];
		}

		// One slot of a resources chest: a resource the player may get, rarer ones less often.
		public static bool GenerateChestResourcesSlot(Player player, out string id, out int amount)
		{
			id = null;
			amount = 0;
			int total = 0;
			// Event resources are left out of the draw.
			for (int i = 0; i < ItemResources.Length; i++)
				if (ItemResources[i].Rareness != ResourceRareness.Event)
					total += ResourceWeight(ItemResources[i].Rareness);
			// If the table has no resources outside the Event class, no resource is given.
			if (total == 0)
				return false;
			int roll = player.GetRandomValue(4, 0, total);
			for (int i = 0; i < ItemResources.Length; i++)
			{
				if (ItemResources[i].Rareness == ResourceRareness.Event)
					continue;
				roll -= ResourceWeight(ItemResources[i].Rareness);
				if (roll < 0)
				{
					id = ItemResources[i].Id;
					// Rarer resources come in smaller amounts: the upper bound passed is 5 for
					// Common and falls by one per rareness step, down to 2 for Legend.
					amount = player.GetRandomValue(4, 1, 4 - (int)ItemResources[i].Rareness + 1);
					return true;
				}
			}
			return false;
		}

		static int ResourceWeight(ResourceRareness rareness)
		{
			// Each rareness halves the weight: Common 8, Rare 4, Elite 2, Legend 1.
			return 8 >> (int)rareness;
		}

		public static List<ChestResult> GenerateChestResources(Player player, ChestResourcesType type, bool apply)
		{
			var result = new List<ChestResult>(type.countSlots);
			// A slot that produces nothing is skipped, so the list can hold fewer than countSlots
			// entries.
			for (int i = 0; i < type.countSlots; i++)
			{
				string id;
				int amount;
				if (GenerateChestResourcesSlot(player, out id, out amount))
					result.Add(new ChestResultResources(id, amount));
			}
			// With apply false, only the contents are returned and the player is not changed.
			if (apply)
				Chest.ApplyChestResult(result);
			return result;
		}

		public static List<ChestResult> ConsumeChestResources(Player player, ChestResourcesType type, JObject extraLog)
		{
			var result = GenerateChestResources(player, type, true);
			// The log id is "resources" followed by the type's id, plus any extra fields from the
			// caller.
			var log = new JObject(2) { { "id", "resources" + type.id } }.AppendExtra(extraLog);
			Chest.FillLog(log, result);
			player.LogAction("chest", log);
			return result;
		}
	}
}
