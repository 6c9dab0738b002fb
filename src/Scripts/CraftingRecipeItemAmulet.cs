/*
 * Crafts a random amulet from a resource subset that stays fixed between crafts. Kind 0 is crafted
 * locally; other kinds are crafted through a server exchange operation. Per-recipe state lives in
 * Player.current.variables under the recipe name: a saved Random state that picks the resource
 * subset, the last craft time for the cooldown, and a craft count that raises the price.
 * FillResourcesCost fills bufferCost, which RemoteCraftCoroutine sends, so the cost must be filled
 * before a remote craft. Craft stores the chosen item index and amulet level in the session, and
 * AfterCraft reads them for its popups.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using LitJson;
using BravelandOnline.Core;

namespace BravelandOnline {
	public class CraftingRecipeItemAmulet : CraftingRecipeItemBase {
		const string SKIP_AFTERCRAFT = "skipAfterCraft";


		/// <summary>
		/// Candidate amulets; Craft picks one by index.
		/// </summary>
		public Item[] possibleItem;
		[ItemResourceId]
		public string[] resources;
		/// <summary>
		/// How many resource types stay in the subset; each costs amountResources.
		/// </summary>
		public int countTypeResources;
		public int amountResources;
		public int availableLevel;
		/// <summary>
		/// Amulet kind index into Tables.allAmuletKind; probability may upgrade it to
		/// possibleResult.
		/// </summary>
		[AmuletKindSelect]
		public int result;
		[Range(0f, 1f)]
		public float probability;
		[AmuletKindSelect]
		public int possibleResult;
		public int cooldown;
		public Color titleColor;
		public int costIncrement;


		/// <summary>
		/// Null until FillResourcesCost runs, and rebuilt on each call.
		/// </summary>
		List<CraftingResourceCost> bufferCost;

		public override bool spendImmediately
		{
			get
			{
				// Only kind 0 crafts locally; any other kind goes through the server.
				return result == 0;
			}
		}
		public override string title
		{
			get
			{
				return RalteNex.Localization.GetMessage("Items.Craft" + Tables.allAmuletKind[result].ToString() + ".Title");
			}
		}

		public override bool hasHint
		{
			get
			{
				return this.possibleItem != null && this.possibleItem.Length > 0;
			}
		}

		public override CraftingRecipeType type
		{
			get
			{
				return CraftingRecipeType.Amulet;
			}
		}

		public override bool hasCooldown
		{
			get
			{
				return this.cooldown > 0;
			}
		}

		public override int minLevel
		{
			get
			{
				return this.availableLevel;
			}
		}

		public override GameCost cost
		{
			get
			{
				// The price grows by costIncrement for each past craft: a base of 10, an increment
				// of 5 and a count of 3 give 25.
				if(baseCost.currency != default(GameCurrency))
				{
					var data = Player.current.variables.Object(this.name);
					return new GameCost(
						currency: baseCost.currency,
						value: baseCost.value + costIncrement * (data != null ? data.Int("count") : 0)
					);
				}

				return base.cost;
			}
		}

		public override void FillResourcesCost(ICraftingCostContainer costContainer)
		{
			if(resources != null && resources.Length > 0)
			{
				var varsList = new List<string>(resources.Length);
				for(int i = 0; i < resources.Length; i++)
				{
					varsList.Add(resources[i]);
				}

				var data = Player.current.variables.Object(this.name);
				
				UnityEngine.Random.State rand;

				bool refreshRand = false;
				// These two recipe names get a fresh subset once the UTC time passes the stored
				// refresh time; the next refresh is set to the start of tomorrow.
				if (this.name == "AmuletSimple" && DateTime.UtcNow > Player.current.timeRefreshAmulet)
				{
					Player.current.timeRefreshAmulet = DateTime.Today.AddDays(1);
					refreshRand = true;
				}
				if (this.name == "AmuletComplicated" && DateTime.UtcNow > Player.current.timeRefreshAmuletIron)
				{
					Player.current.timeRefreshAmuletIron = DateTime.Today.AddDays(1);
					refreshRand = true;
				}

				// A new seed is stored and saved only when there is no state yet or a refresh is
				// due. Otherwise the stored state is restored, so repeated calls keep picking the
				// same subset.
				if (data == null || refreshRand)
				{
					int seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);

					UnityEngine.Random.InitState(seed);
					rand = UnityEngine.Random.state;
					Player.current.variables[this.name] = new JObject(1)
					{
						{ "state", JsonUtility.ToJson(rand) }
					};
					Player.current.Save();
				}
				else
				{
					rand = JsonUtility.FromJson<UnityEngine.Random.State>(data.String("state"));
				}
				// Unity's global Random state is saved and restored, so this selection doesn't
				// shift other random draws.
				var temp = UnityEngine.Random.state;

				UnityEngine.Random.state = rand;
				// Random entries are removed until countTypeResources remain: a pool of 5 with a
				// count of 2 loses 3. If the count is at least the pool size, all are kept.
				while(varsList.Count > this.countTypeResources)
				{
					int rndVar = UnityEngine.Random.Range(0, varsList.Count);
					varsList.RemoveAt(rndVar);
				}
				UnityEngine.Random.state = temp;
				bufferCost = new List<CraftingResourceCost>();
				for (int i = 0; i < varsList.Count; i++)
				{
					var res = CraftingResourceItemResource.Get(varsList[i]);
					if (res == null)
					{
						continue;
					}
					costContainer.AddCost(res, amountResources);
					bufferCost.Add(new CraftingResourceCost(res, amountResources));
				}
			}
		}

		public override IEnumerator AfterCraft(CraftingSession session)
		{
			object skip;
			if (session.Get(SKIP_AFTERCRAFT, out skip))
			{
				yield break;
			}

			// Defaults to item index 0 and the base kind unless Craft stored a choice.
			var res = new KeyValuePair<int, int>(0, result);
			object regularResult;
			if(session.Get(this, out regularResult))
			{
				res = (KeyValuePair<int, int>)regularResult;
			}

			var popup_info2 = CommonUI.current.MakeCraftAmuletInfoPopup(possibleItem[res.Key], result, res.Value);
			while (popup_info2)
			{
				yield return null;
			}

			var amuletItem = Player.current.GetItem(possibleItem[res.Key]);
			// The previous count is the current count minus the amount just added, so
			// GetUpgradeLevel can tell which levels changed.
			var amountAmulet = ItemAmulet.GetAmountWoodAmulet(res.Value);
			var newCount = amuletItem.amount;
			var oldCount = newCount - amountAmulet;

			int minLevel;
			int maxLevel;
			GetUpgradeLevel(oldCount, newCount, out minLevel, out maxLevel);

			var popup_info = CommonUI.current.MakeItemAccessoryInfoPopup(null, possibleItem[res.Key], maxLevel, true, minLevel);
			while (popup_info)
			{
				yield return null;
			}

			var popup = PromptEquipt(possibleItem[res.Key] as ItemAmulet, session);
			while(popup)
			{
				yield return null;
			}
		}

		public IEnumerator RemoteCraftCoroutine(CraftingSession session)
		{
			var loader = LoadingPopup.Create(RalteNex.Localization.GetMessage("Common.Loading"));

			var operation = new CraftItemAmuletOperation(ExchangeOperation.GetTimestamp(), this, bufferCost);
			using (var r = Remote.current.ReserveExchangeOperation(operation.ToJson()))
			{
				while (r.status == RemoteRequestStatus.Working)
				{
					yield return null;
				}

				// Unlike item recipes, going offline only shows an alert here, with no local
				// fallback.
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
					session.Set(SKIP_AFTERCRAFT, true);
					yield break;
				}

				// On success the server operation carries the result, so the local popups are
				// skipped.
				session.Set(SKIP_AFTERCRAFT, true);

				JObject receivedOperationJson = r.result.Object("exchangeOperation");
				if (receivedOperationJson != null)
				{
					operation = new CraftItemAmuletOperation(receivedOperationJson);
				}

				Player.current.AddExchangeOperation(operation);

				var save = SaveManager.current.Save(Player.current, false);
				while (!save.IsCompleted)
				{
					yield return null;
				}

				loader.Close();
			}
		}

		public override IEnumerator Craft(CraftingSession session)
		{
			if(!this.spendImmediately)
			{
				return RemoteCraftCoroutine(session); 
			}


			int amuletLevel = result;
			// An upgrade happens when the roll falls below probability.
			if (Player.current.GetRandomValue(6) < this.probability)
			{
				amuletLevel = possibleResult;
			}
			session.Set(this, amuletLevel);

			int amountWood = ItemAmulet.GetAmountWoodAmulet(amuletLevel);
			int indexPossibleItem = Player.current.GetRandomValue(6, 0, possibleItem.Length);
			// This pair replaces the int stored under the same key; AfterCraft casts the value to
			// this pair.
			session.Set(this, new KeyValuePair<int,int>(indexPossibleItem, amuletLevel));
			Player.current.AddItem(possibleItem[indexPossibleItem], amountWood);


			// A fresh seed gives the next FillResourcesCost a new subset. lastCraft drives the
			// cooldown, and count drives the price increment.
			int seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);

			var data = Player.current.variables.Object(this.name);
			if (data == null)
			{
				Player.current.variables[this.name] = new JObject(2);
				data = Player.current.variables[this.name].Object();
			}

			var temp = UnityEngine.Random.state;
			UnityEngine.Random.InitState(seed);
			data["state"] = JsonUtility.ToJson(UnityEngine.Random.state);
			data["lastCraft"] = DateTime.Now;
			data["count"] = data.Int("count") + 1;
			UnityEngine.Random.state = temp;


			var log = session.log ?? (session.log = new JObject());
			// The stored state just changed, so the session is told to rebuild the cost.
			if (this.resources != null && resources.Length > 0)
			{
				session.rebuildCost = true;
			}
			log["recipe"] = base.name;
			log["result"] = new JObject(3)
				{
					{ "type", "amulet" },
					{ "id", this.possibleItem[indexPossibleItem].className },
					{ "amount", amountWood }
				};

			return null;
		}

		public override int GetProductAmount()
		{
			return 0;
		}

		public override void GetLargeIcon(out PPSpriteBundle bundle, out string sprite, out float scale)
		{
			if(this.possibleItem != null && this.possibleItem.Length > 0)
			{
				bundle = this.possibleItem[0].iconBundle;
				sprite = "Craft" + Tables.allAmuletKind[result].ToString();
				scale = 1f;
			}
			else
			{
				bundle = null;
				sprite = null;
				scale = 1f;
			}
		}

		public override void FillAttributeIcons(List<ItemAttributeIcon> target, PlayerItemData data)
		{
			if(this.item.attributes == null || this.item.attributes.Length == 0)
			{
				return;
			}

			float addPositionY = 0;
			// The icon is shifted 50 units when the first attribute is a leadership attribute.
			if (Array.IndexOf(CreatureMetadata.LeadershipAttributes, this.item.attributes[0].attribute) >= 0)
			{
				addPositionY += 50;
			}

			var pattern = Tables.AmuletAttributesValue[0][result].ToString();
			target.Add(new ItemAttributeIcon() { icon = "icon_leadership", value = pattern, extraOffset = addPositionY });
		}

		public override void ShowHint()
		{
			if (this.possibleItem == null || this.possibleItem.Length == 0)
			{
				return;
			}
			
			// Probability is shown as a rounded percent: 0.25 shows 25.
			AlertPopup.Create(String.Format(RalteNex.Localization.GetMessage("CraftingRecipeItemAmulet.CreateAmuletPercent"), GenetiveTitleItems(result), Tables.AmuletAttributesValue[0][result],
				Mathf.RoundToInt(probability * 100), RalteNex.Localization.GetMessage("Items.Craft" + Tables.allAmuletKind[possibleResult].ToString() + ".Title"),
				Tables.AmuletAttributesValue[0][possibleResult]));

		}

        public override void SetDescriptionEffect(PPTextMesh description)
        {
			// Only diamond-priced recipes get the amulet description; others use the base text.
			if (cost.currency == GameCurrency.Diamonds)
			{
				description.gameObject.SetActive(true);
				description.text = String.Format(RalteNex.Localization.GetMessage("CraftingRecipeItemAmulet.Create"), GenetiveTitleItems(result));
			}
			else
            {
				base.SetDescriptionEffect(description);
			}
        }
        
        public override void SetTitleColor(PPTextMesh title, Color diamondColor)
        {
			title.color = titleColor;
        }

        public override bool AvailableCraft()
		{
			float secondsToCraft = this.SecondsToCraft();
			return secondsToCraft <= 0;
		}

		public override float SecondsToCraft()
		{
			// Never crafted gives DateTime.MinValue. With a cooldown of 3600 and a craft 10
			// minutes ago, 3000 seconds remain; the result never goes below 0.
			var time = getLastTimeCraft();
			var timeAfterCraft = time.AddSeconds(cooldown);
			return Mathf.Max(0, (float)(timeAfterCraft - DateTime.Now).TotalSeconds);
		}

		/// <summary>
		/// Returns null when the amulet isn't owned or the equipped one is at least as high a
		/// level. Otherwise it returns a prompt that equips on Yes and closes the session's items
		/// popup.
		/// </summary>
		Popup PromptEquipt(ItemAmulet item, CraftingSession session)
		{
			var equipItem = Player.current.GetItem(item);
			if (equipItem == null || equipItem.amount <= 0)
			{
				return null;
			}
			PlayerItemData itemData = Player.current.GetEquippedItem(equipItem.item.slot);
			if (itemData != null)
			{
				ItemAmulet curAmulet = itemData.item as ItemAmulet;
				int level_cur_amulet = curAmulet.GetLevelPlayerItem(itemData, 0);
				int level_recent_amulet = item.GetLevelPlayerItem(equipItem, 0);
				if (level_cur_amulet >= level_recent_amulet)
				{
					return null;
				}
			}


			PromptPopup popup = PromptPopup.Create(RalteNex.Localization.GetMessage("AdventureWorldMapScript.ChallengeTreasure2Complete.2"), 1f, 1f);
			popup.onResult = delegate (PromptPopup p)
			{
				if (p.result == PromptPopupResult.Yes)
				{
					Player.current.SetEquippedItem(equipItem.item.slot, equipItem);
					HeroPopup.Spawn();
					session.itemsPopup.Close();
				}

			};

			return popup;
		}

		string GenetiveTitleItems(int level)
		{
			return RalteNex.Localization.GetMessage("Items.Craft" + Tables.allAmuletKind[level].ToString() + "Genetive.Title");
		}

		private DateTime getLastTimeCraft()
		{
            var data = Player.current.variables.Object(this.name);
			if (data != null)
			{
				return data.DateTime("lastCraft", DateTime.MinValue);
			}
			return DateTime.MinValue;
		}

		/// <summary>
		/// Reads both counts as digits in base Tables.CountAmuletForUpgrade, from the lowest digit.
		/// maxLevel is the first level whose digit grew. minLevel is the first earlier level whose
		/// digit dropped, or maxLevel if none did. In base 3, going from 2 to 4 turns digits (2,0)
		/// into (1,1), giving a min of 0 and a max of 1.
		/// </summary>
		public static void GetUpgradeLevel(int oldValue, int newValue, out int minLevel, out int maxLevel)
        {
            int level = 0;
            minLevel = -1;
            while (newValue > 0)
            {
                int deltaOld = oldValue % Tables.CountAmuletForUpgrade;
                int deltaNew = newValue % Tables.CountAmuletForUpgrade;
                if (deltaNew > deltaOld)
                {
                    maxLevel = Mathf.Clamp(level, 0, Tables.allAmuletKind.Length - 1);
                    if (minLevel == -1)
                    {
                        minLevel = maxLevel;
                    }
                    return;
                }
                if (deltaNew < deltaOld && minLevel == -1)
                {
                    minLevel = level;
                }
                ++level;
                newValue /= Tables.CountAmuletForUpgrade;
                oldValue /= Tables.CountAmuletForUpgrade;
            }
            // If no digit grew, the level where the loop stopped is used, clamped to the valid
            // kinds.
            maxLevel = Mathf.Clamp(level, 0, Tables.allAmuletKind.Length - 1);
            if (minLevel == -1)
            {
                minLevel = maxLevel;
            }
        }
    }
}
