/*
 * Builds random-chest rewards by two routes. GetChestOld draws reward kinds locally from a
 * weighted slot table, trimmed by player level in Filter, turns each kind into a ChestResult
 * through GetСhestResultByType, and applies the results. bannedItems is shared across draws, so
 * item classes drawn earlier are passed to later hero, skin and equipment results.
 * GenerateRemoteChestResult instead sends a chest operation to the remote service, stores the
 * operation it gets back on the player and saves, reporting success through a flag. The static
 * members map chest sizes to slot counts, icons and titles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using PPTech;
using Random = UnityEngine.Random;
using Mathf = UnityEngine.Mathf;
using RalteNex;


namespace BravelandOnline.Core
{
	public class ChestRandom : Chest
	{
        private const int AMULET_LEVEL_UNLOCK           = 20;
        private const int EQUIP_COMMON_LEVEL_UNLOCK     = 10;
        private const int RESOURCE_COMMON_LEVEL_UNLOCK  = 4;
        private const int RESOURCE_RARE_LEVEL_UNLOCK    = 4;
        private const int RESOURCE_ELITE_LEVEL_UNLOCK   = 20;


        /// <summary>
        /// Pairs each reward kind with its relative weight for GetChestOld. The pick loop only
        /// selects an entry when the roll is below its weight, so an entry weighted 0 never wins,
        /// even though GetСhestResultByType still has a case for it.
        /// </summary>
        private static readonly KeyValuePair<string, int>[] _availableSlots = new[]
		{
			new KeyValuePair<string, int>("Gold1", 3000),
			new KeyValuePair<string, int>("Gold2", 1500),
			new KeyValuePair<string, int>("Gold3", 900),
			new KeyValuePair<string, int>("Gold4", 600),
			new KeyValuePair<string, int>("Gold5", 300),
			new KeyValuePair<string, int>("Diamond1", 0),
			new KeyValuePair<string, int>("Diamond2", 0),
			new KeyValuePair<string, int>("Diamond3", 0),
			new KeyValuePair<string, int>("Diamond4", 0),
			new KeyValuePair<string, int>("CreatureCommon", 3000),
			new KeyValuePair<string, int>("CreatureRare", 1300),
			new KeyValuePair<string, int>("CreatureElite", 500),
			new KeyValuePair<string, int>("CreatureLegend", 150),
			new KeyValuePair<string, int>("Hero", 1500),
			new KeyValuePair<string, int>("Skin", 0),
            new KeyValuePair<string, int>("SkinTier1", 400),
            new KeyValuePair<string, int>("SkinTier2", 200),
            new KeyValuePair<string, int>("SkinTier3", 50),
            new KeyValuePair<string, int>("Resources", 0),
            new KeyValuePair<string, int>("ResourcesCommon", 3000),
            new KeyValuePair<string, int>("ResourcesRare", 1500),
            new KeyValuePair<string, int>("ResourcesElite", 500),
            new KeyValuePair<string, int>("SpellSlice", 3000),
            new KeyValuePair<string, int>("AmuletWood", 3000),
            new KeyValuePair<string, int>("AmuletIron", 1500),
            new KeyValuePair<string, int>("AmuletBronze", 800),
            new KeyValuePair<string, int>("AmuletSilver", 400),
            new KeyValuePair<string, int>("AmuletGold", 100),
            new KeyValuePair<string,int>("EquipCommon",700)
        };

        /// <summary>
        /// Pairs each chest size name with its number of reward slots. GetTitle puts the count into
        /// the title, and GenerateRemoteChestResult maps counts 1 to 5 to chest types.
        /// </summary>
        public static readonly KeyValuePair<string, int>[] ChestTypes = new[]
		{
			new KeyValuePair<string /*chestType*/, int /*countSlots*/>("Tiny",    1),
			new KeyValuePair<string /*chestType*/, int /*countSlots*/>("Small",   2),
			new KeyValuePair<string /*chestType*/, int /*countSlots*/>("Average", 3),
			new KeyValuePair<string /*chestType*/, int /*countSlots*/>("Large",   4),
			new KeyValuePair<string /*chestType*/, int /*countSlots*/>("Huge",    5)
		};

        private const string Id = "random";

        // это для SkinTier
        private readonly List<string>   tier1;
        private readonly List<string>   tier2;
        private readonly List<string>   tier3;

        // это для EquipCommon
        private readonly List<CraftingRecipeType> itemTypes;

        /// <summary>
        /// Fills the skin pools for SkinTier1-3 and the four equipment types that EquipCommon draws
        /// from.
        /// </summary>
        public ChestRandom()
        {
            this.tier1 = new List<string> { "KnightsArmored", "NorthernStudent", "RoguesGentleman", "OrcsPeaceful" };
            this.tier2 = new List<string> { "PiratesCaptainHook", "ElvesArmored", "RoguesArabic", "AcademyChinese" };
            this.tier3 = new List<string> { "KnightsAdept", "AcademyPyromancer", "OrcsDark", "UndeadDeath" };
            this.itemTypes = new List<CraftingRecipeType> { CraftingRecipeType.Weapon, CraftingRecipeType.Armor, CraftingRecipeType.Boots, CraftingRecipeType.Belt };
        }

        public const string TinyChest = "Tiny";
        public const string SmallChest = "Small";
        public const string AverageChest = "Average";
        public const string LargeChest = "Large";
        public const string HugeChest = "Huge";

        public static PPSpriteBundle GetSpriteBundle()
        {
            return PPSpriteBundle.Load("CommonUI");
        }

        public static string GetIconSprite(string type) 
        {
            switch (type) 
            {
                case ChestRandom.TinyChest: return "chest_random_tiny";
                case ChestRandom.SmallChest: return "chest_random_small";
                case ChestRandom.AverageChest: return "chest_random_average";
                case ChestRandom.LargeChest: return "chest_random_large";
                case ChestRandom.HugeChest: return "chest_random_huge";
            }
            return string.Empty;
        }

        /// <summary>
        /// Fills the localized title with the pair's slot count, for example 3 for Average.
        /// </summary>
        public static string GetTitle(KeyValuePair<string, int> type)
        {
            return string.Format(RalteNex.Localization.GetMessage("ChestRandom.Title"), type.Value);
        }

        public override string id
        {
			get { return ChestRandom.Id; }
		}

		public override string GetAdjective ()
		{
			return RalteNex.Localization.GetMessage("ChestRandom.Random");
		}

        /// <summary>
        /// GetChestOld has already applied the rewards by the time they are logged here. The log
        /// uses the random id, merged with extraLog and each result's own entry.
        /// </summary>
        public List<ChestResult> ConsumeUnconditionallyOld(int countSlots, JObject extraLog)
		{
			var  result = this.GetChestOld(countSlots);

			var  log = new JObject(2) { { "id", ChestRandom.Id } }.AppendExtra(extraLog);
			Chest.FillLog(log, result); 
			Player.current.LogAction("chest", log); 
			return result;
		}
        /// <summary>
        /// Drops kinds that the player's level has not unlocked: amulets (any key containing
        /// Amulet) below 20, EquipCommon below 10, common and rare resources below 4, and elite
        /// resources below 20. The input list is left unchanged.
        /// </summary>
        private List<KeyValuePair<string, int>> Filter(List<KeyValuePair<string, int>> list)
        {
            //фильтр рнговых предметов
            List<KeyValuePair<string, int>> pairs = new List<KeyValuePair<string, int>>();
            foreach (KeyValuePair<string, int> pair in list)
            {
                if (pair.Key.Contains("Amulet") && Player.current.level < ChestRandom.AMULET_LEVEL_UNLOCK)
                    continue;
                if (pair.Key == "EquipCommon" && Player.current.level < ChestRandom.EQUIP_COMMON_LEVEL_UNLOCK)
                    continue;
                if (pair.Key == "ResourcesCommon" && Player.current.level < ChestRandom.RESOURCE_COMMON_LEVEL_UNLOCK)
                    continue;
                if (pair.Key == "ResourcesRare" && Player.current.level < ChestRandom.RESOURCE_RARE_LEVEL_UNLOCK)
                    continue;
                if (pair.Key == "ResourcesElite" && Player.current.level < ChestRandom.RESOURCE_ELITE_LEVEL_UNLOCK)
                    continue;
                pairs.Add(pair);
            }
            return pairs;
        }
		
		public List<ChestResult> GetChestOld(int countSlots)
		{
			var  result = new List<ChestResult>(countSlots);

			var  bannedItems = new List<string>();
			var  slots = new List<KeyValuePair<string, int>>(_availableSlots);
            slots = Filter(slots);

            // old 
            while (result.Count < countSlots)
			{
				// Each pass either adds a result or removes a slot kind, so the loop always ends.
				// It stops early, with fewer results, once every kind has been removed.
				if (slots == null || slots.Count == 0) break;

				var totalWeight = 0;
				for (var i = 0; i < slots.Count; ++i) totalWeight += slots[i].Value;

				// Weighted pick: walk the kinds, subtracting each weight until the roll falls
				// below one. For example, 4000 passes Gold1 (3000) leaving 1000, which is below
				// Gold2's 1500, so Gold2 is picked.
				var rnd = Player.current.GetRandomValue(4, 0, totalWeight);

				var index = 0;
                for(var i = 0; i < slots.Count; ++i)
				{
					var chance = slots[i].Value;
					if (rnd < chance)
					{
						index = i;
						break;
					}

					rnd -= chance;
				}

				var  remoteResult = this.GetСhestResultByType(slots[index].Key, bannedItems);
				// A kind that gives nothing usable is removed so it is not drawn again. A kind
				// that succeeds stays in the table and can be drawn again.
				if (remoteResult == null || remoteResult.isEmpty || !remoteResult.isAvailable)
				{
					slots.RemoveAt(index);
				}
				else
				{
					var itemClassName = remoteResult.GetItemClassName();
					// Recording the item class lets later draws receive it through bannedItems.
					if (!string.IsNullOrEmpty(itemClassName)) bannedItems.Add(itemClassName);
					result.Add(remoteResult);
				}
			}

			// The results are shuffled before being applied, so their order no longer follows the
			// draw order.
			Utilities.Shuffle(result);

			for (var i = 0; i < result.Count; ++i) result[i].Apply();
			return result;
		}

        public IEnumerator ConsumeUnconditionally(int countSlots, JObject extraLog)
        {
            // Runs the remote route at zero gold cost, with no flag and offer id -1, and waits for
            // it to finish.
            yield return Player.current.hostBehaviour.StartCoroutine(this.GetChest(countSlots, new GameCost(GameCurrency.Gold, 0), null, -1));
        }
 
        public IEnumerator GetChest(int countSlots, GameCost cost, ValueRef<bool> flag, int offerId)
        {
            yield return Player.current.hostBehaviour.StartCoroutine(this.GenerateRemoteChestResult(countSlots, cost, flag, offerId));
        }

        public IEnumerator GenerateRemoteChestResult(int countSlots, GameCost cost, ValueRef<bool> flag, int offerId )
        {
            // The flag stays false unless both the exchange and the save succeed, so callers can
            // check it after the coroutine ends.
            if (flag != null) { flag.Value = false; }
            LoadingPopup loader = LoadingPopup.Create(RalteNex.Localization.GetMessage("Common.Loading"), 0.0f, 1.0f);

            ChestType type;
            // Slot counts 1-5 map to the five random chest types; any other count falls back to
            // Tiny.
            switch (countSlots)
            {
                case 1: type = ChestType.RandomTiny; break;
                case 2: type = ChestType.RandomSmall; break;
                case 3: type = ChestType.RandomAverage; break;
                case 4: type = ChestType.RandomLarge; break;
                case 5: type = ChestType.RandomHuge; break;
                default: type = ChestType.RandomTiny; break;
            }

            ChestOperation operation = new ChestOperation(ExchangeOperation.GetTimestamp(), type, cost, (int)type, offerId, null);

            using (RemoteRequestSecure r = GlobalSingleton<Remote>.current.ReserveExchangeOperation(operation.ToJson()))
            {
                while (r.status == RemoteRequestStatus.Working) yield return null;

                // Once polling stops, a failure shows either a no-connection alert or a generic
                // error alert, closes the loader and ends without touching the player.
                if (r.status != RemoteRequestStatus.Success)
                {
                    if (r.error.CheckOffline())
                    {
                        AlertPopup.Create(RalteNex.Localization.GetMessage("UnitRefill.NoConnection"));
                    }
                    else
                    {
                        AlertPopup.Create(RalteNex.Localization.GetMessage("HeroItemsEnchantPopupButton.OperationError"));
                    }
                   
                    loader.Close();
                    yield break;
                }

                // If the service returns its own exchange operation, it replaces the locally built
                // one; otherwise the local one is kept.
                var receivedOperationJson = r.result.Object("exchangeOperation");
                if (receivedOperationJson != null)
                {
                    operation = new ChestOperation(receivedOperationJson);
                }
            }

            // The operation is added and the player saved only after the request has succeeded.
            // The coroutine waits for the save before setting the flag and closing the loader.
            Player.current.AddExchangeOperation(operation);

            ISaveManagerSaveResult save = GlobalSingleton<SaveManager>.current.Save(Player.current, false);
            while (!save.IsCompleted) yield return null;

            if (flag != null) { flag.Value = true; }
            loader.Close();
       
        }

        /// <summary>
        /// Turns a reward kind name into a new, not yet applied ChestResult. Gold and diamonds get
        /// fixed amounts, creatures and amulets are chosen by rareness, and bannedItems is
        /// forwarded to hero, skin and equipment results.
        /// </summary>
        private ChestResult GetСhestResultByType(string type, List<string> bannedItems)
		{
			switch (type)
			{
				case "Gold1": return new ChestResultGold(10000);
				case "Gold2": return new ChestResultGold(15000);
				case "Gold3": return new ChestResultGold(20000);
				case "Gold4": return new ChestResultGold(30000);
				case "Gold5": return new ChestResultGold(50000);
				
				case "Diamond1": return new ChestResultDiamonds(5, Id);
				case "Diamond2": return new ChestResultDiamonds(10, Id);
				case "Diamond3": return new ChestResultDiamonds(20, Id);
				case "Diamond4": return new ChestResultDiamonds(50, Id);

				case "CreatureCommon": return new ChestResultUnitPremiumSmall(CreatureRareness.Common);
				case "CreatureRare": return new ChestResultUnitPremiumSmall(CreatureRareness.Rare);
				case "CreatureElite": return new ChestResultUnitPremiumSmall(CreatureRareness.Elite);
				case "CreatureLegend": return new ChestResultUnitPremiumSmall(CreatureRareness.Legend);
				case "Hero": return new ChestResultHero(bannedItems);
				case "Skin": return new ChestResultSkin(bannedItems);
				case "Resources": return new ChestResultResources();
				// Generates one free scroll reward set and keeps only its first scroll. If there
				// is no scroll it returns null, which makes GetChestOld drop this kind.
				case "SpellSlice":
                    List<ChestResult> chestResults = ScrollFree.GenerateChestResult(1);
                    for (int i = 0; i < chestResults.Count; i++)
                    {
                        if (chestResults[i] is ChestResultScroll)
                            return chestResults[i];
                    }
                    return null;
                case "AmuletWood": return new ChestResultAmulet(Tables.AmuletKind.Wood);
                case "AmuletIron": return new ChestResultAmulet(Tables.AmuletKind.Iron);
                case "AmuletBronze": return new ChestResultAmulet(Tables.AmuletKind.Bronze);
                case "AmuletSilver": return new ChestResultAmulet(Tables.AmuletKind.Silver);
                case "AmuletGold": return new ChestResultAmulet(Tables.AmuletKind.Gold);
                // Unity's integer Random.Range excludes its upper bound, so common resources give
                // 6-8, rare 3-5 and elite 1-3. The Max with 1 keeps the amount at least one.
                case "ResourcesCommon": return new ChestResultResources(Tables.ResourceRareness.Common, Mathf.Max(1, UnityEngine.Random.Range(6, 9)));
                case "ResourcesRare": return new ChestResultResources(Tables.ResourceRareness.Rare, Mathf.Max(1, UnityEngine.Random.Range(3, 6)));
                case "ResourcesElite": return new ChestResultResources(Tables.ResourceRareness.Elite, Mathf.Max(1, UnityEngine.Random.Range(1, 4)));

                case "SkinTier1": return new ChestResultSkin(bannedItems, this.tier1);
                case "SkinTier2": return new ChestResultSkin(bannedItems, this.tier2);
                case "SkinTier3": return new ChestResultSkin(bannedItems, this.tier3);

                // Picks one of the four equipment types at random. The rareness is Common below
                // level 26, Uncommon from 26 to 37 and Rare from 38.
                case "EquipCommon": return new ChestResultSuitableItem(itemTypes[UnityEngine.Random.Range(0,itemTypes.Count)], 
                                                                       Player.current.level < 26 ? ItemRareness.Common : Player.current.level < 38 ? ItemRareness.Uncommon : ItemRareness.Rare,
                                                                       bannedItems);

                // Unknown kinds return null, which GetChestOld treats like an unavailable result.
                default: return null;
			}
        }
	}
}
