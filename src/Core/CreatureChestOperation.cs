using System;
using System.Collections.Generic;
using PPTech;
using LitJson;
using UnityEngine;
using RalteNex;

namespace BravelandOnline.Core
{
	/// <summary>
	/// Represents operation in the exchange of resources between player and the game server.
	/// </summary>
	public class CreatureChestOperation : ExchangeOperation
	{
		/// <summary>
		/// Type id used in JSON.
		/// </summary>
		public const int TypeId = 6;

		/// <summary>
		/// Holds operation timestamp.
		/// </summary>
		private long _timeStamp;

		/// <summary>
		/// Creature metadata.
		/// </summary>
		private CreatureMetadata _creature;

		/// <summary>
		/// Initial probability.
		/// </summary>
		private bool _initialProbability;

		/// <summary>
		/// Holds operation cost.
		/// </summary>
		private GameCost _cost;

		/// <summary>
		/// Holds server id.
		/// </summary>
		private long _serverId;

		/// <summary>
		/// Minimum amount.
		/// </summary>
		private int _minAmount;

		/// <summary>
		/// Maximum amount.
		/// </summary>
		private int _maxAmount;

		/// <summary>
		/// Amount to got.
		/// </summary>
		private int _amount;

		/// <summary>
		/// Amount to buy additional.
		/// </summary>
		private int _amountBuy;

		/// <summary>
		/// Holds resource balance.
		/// </summary>
		private JObject _resourceBalance;

		/// <summary>
		/// Loads operation.
		/// </summary>
		/// <param name="json">JSON object with operation serialized.</param>
		public CreatureChestOperation(JObject json)
		{
			FromJson(json);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CreatureChestOperation"/> class.
		/// </summary>
		/// <param name="timestamp">Operation timestamp.</param>
		/// <param name="offer">Chest metadata.</param>
		/// <param name="cost">Operation cost.</param>
		/// <param name="amount">Unit amount.</param>
		public CreatureChestOperation(long timestamp, CreatureChestOffer offer, GameCost cost, int amount)
		{
			_timeStamp = timestamp;
			_creature = offer.creature;
			_cost = cost;
			_serverId = offer.id;
			_minAmount = offer.minAmount;
			_maxAmount = offer.maxAmount;
			_amount = amount;
			_amountBuy = offer.amountBuy;
			// True only when the player has no available unit of this class at creation time. It
			// is kept so the logs and Consume reflect ownership before the chest was bought.
			_initialProbability = GlobalSingleton<Player>.current.GetAvaliableUnit(_creature.className) == null; 
		}

		/// <summary>
		/// Gets the type.
		/// </summary>
		/// <value>The type.</value>
		public override int type
		{
			get
			{
				return CreatureChestOperation.TypeId;
			}
		}
		
		/// <summary>
		/// Spends the operation cost of the player.
		/// </summary>
		public override bool Apply()
		{
			// If spending fails, the operation is not applied: nothing is logged and the balance
			// snapshot is left as it was.
			if (!GlobalSingleton<Player>.current.Spend(_cost, "Chest", "CreatureChest"))
				return false;

			long spent, earned;
			
			// Only gold and diamonds get a balance snapshot. Any other currency leaves this as an
			// empty object.
			_resourceBalance = new JObject(2);
			if (_cost.currency == GameCurrency.Gold)
			{
				GlobalSingleton<Player>.current.TotalGoldSpendings(out spent, out earned);
				_resourceBalance["goldSpent"] = spent;
				_resourceBalance["goldEarned"] = earned;
			}
			else if (_cost.currency == GameCurrency.Diamonds)
			{
				GlobalSingleton<Player>.current.TotalDiamondsSpendings(out spent, out earned);
				_resourceBalance["diamondsSpent"] = spent;
				_resourceBalance["diamondsEarned"] = earned;
			}
						
			var log = new JObject();
			_cost.AddToLog(log, true);
			log["timestamp"] = _timeStamp;
			log["serverId"] = _serverId;
			log["creature"] = _creature.name;
			log["minAmount"] = _minAmount;
			log["maxAmount"] = _maxAmount;
			log["amount"] = _amount;
			log["amountBuy"] = _amountBuy;
			log["initialProbability"] = _initialProbability;
			log["balance"] = _resourceBalance;
			GlobalSingleton<Player>.current.LogAction("operations.creatureChestApply", log);

			return true;
		}
		
		/// <summary>
		/// Returns the operation cost to the player.
		/// </summary>
		public override void Rollback()
		{
			GlobalSingleton<Player>.current.ReturnCost(_cost);

			var log = new JObject();
			_cost.AddToLog(log, false);
			log["timestamp"] = _timeStamp;
			log["serverId"] = _serverId;
			log["creature"] = _creature.name;
			log["minAmount"] = _minAmount;
			log["maxAmount"] = _maxAmount;
			log["amount"] = _amount;
			log["amountBuy"] = _amountBuy;
			log["initialProbability"] = _initialProbability;
			GlobalSingleton<Player>.current.LogAction("operations.creatureChestRollBack", log);
		}

		/// <summary>
		/// Confirm synchronization result with the game server.
		/// </summary>
		/// <param name="json">Result object.</param>
		/// <returns>The operation was successful.</returns>
		public override bool Consume(JObject json)
		{
			var arr = json.Array("chestResult");
			var isLimited = json.Bool("isLimited", false);
			var result = ExtractResult(arr, isLimited);
			var success = json.Bool("success");
			
			if (success && result != null)
			{
				// The guaranteed creature replaces one premium slot. If no slot matches (-1), the
				// server's items are kept unchanged.
				var slot = FindSuitableSlot(result);
				
				if (slot != -1)
				{
					result.RemoveAt(slot);
					
					// Ownership is read before ApplyChestResult, so it reflects the state before
					// this chest. A creature the player does not own gets the fixed _amount. An
					// owned creature gets a random count between _minAmount and _maxAmount.
					var existingUnit = GlobalSingleton<Player>.current.GetAvaliableUnit(_creature.className);
					result.Add(
						new ChestResultUnitSimple(
							_creature,
							existingUnit == null ? _amount : GlobalSingleton<Player>.current.GetRandomValue(4, _minAmount, _maxAmount)
						)
					);
				}
			}
			
			// This runs even when success is false, so the server's items are applied without the
			// substitution.
			Chest.ApplyChestResult(result);
			GlobalSingleton<PlatformExtrasManager>.current.LogOffer("creatureChest-" + _creature.name, "buy");
			CommonUI.current.MakeChestResultPopup(result, ChestResultType.Creatures);
			
			var log = new JObject();
			log["timestamp"] = _timeStamp;
			log["serverId"] = _serverId;
			log["creature"] = _creature.name;
			log["minAmount"] = _minAmount;
			log["maxAmount"] = _maxAmount;
			log["amount"] = _amount;
			log["amountBuy"] = _amountBuy;
			log["initialProbability"] = _initialProbability;
			if (result != null) Chest.FillLog(log, result);
			GlobalSingleton<Player>.current.LogAction("operations.creatureChestConsume", log);

			// This always returns true, whatever the server reported.
			return true;
		}
		
		/// <summary>
		/// Finds the suitable slot for receiving additional units.
		/// </summary>
		/// <returns>The suitable slot.</returns>
		/// <param name="result">Chest result items.</param>
		private int FindSuitableSlot(List<ChestResult> result)
        {
			// Slot priority is the same class first, then firstRareness, then secondRareness. Only
			// ChestResultUnitPremium entries are candidates. Example: for a Legend or Elite
			// creature it tries Elite, then Rare; for any other rareness it tries Rare, then
			// Common.
			var creatureSlot = result.FindIndex(
                a => a is ChestResultUnitPremium && ((ChestResultUnitPremium)a).creature.className == _creature.className
            );
            
            var firstRareness = (_creature.rareness == CreatureRareness.Legend || _creature.rareness == CreatureRareness.Elite) ? 
                CreatureRareness.Elite : CreatureRareness.Rare;
            var secondRareness = (_creature.rareness == CreatureRareness.Legend || _creature.rareness == CreatureRareness.Elite) ?
                CreatureRareness.Rare : CreatureRareness.Common;
            
            if (creatureSlot < 0)
            {
                creatureSlot = result.FindIndex(
                   a => a is ChestResultUnitPremium && ((ChestResultUnitPremium)a).creature.rareness == firstRareness
                );
            }
            
            if (creatureSlot < 0)
            {
                creatureSlot = result.FindIndex(
                   a => a is ChestResultUnitPremium && ((ChestResultUnitPremium)a).creature.rareness == secondRareness
                );
            }
            
            // Returns -1 when no premium entry matches at any of the three steps.
            return creatureSlot;
        }

		/// <summary>
		/// Extracts chest result.
		/// </summary>
		/// <param name="arr">JSON array of chest items.</param>
		/// <param name="isLimited">Is limited result.</param>
		/// <returns>Enumeration of chest results.</returns>
		private List<ChestResult> ExtractResult(JArray arr, bool isLimited)
		{
			var result = new List<ChestResult>();

			// Entries that are not of type "unit", have no unit object, or carry an unknown
			// creature id are dropped silently.
			for (int i = 0; i < arr.Count; ++i)
			{
				var obj = arr[i];
				string type = obj.String("type");

				if (type == "unit")
				{
					var unit = obj.Object("unit");
					if (unit != null)
					{
						var creature = CreatureMetadata.Find(unit.String("id"));
						
						if (creature != null)
						{
							// Limited results become ChestResultUnit, which FindSuitableSlot never
							// picks, so no substitution happens for them. A missing count defaults
							// to 1.
							if (isLimited)
                                result.Add(new ChestResultUnit(creature, unit.Int("count", 1)));
                            else
                                result.Add(new ChestResultUnitPremium(creature, unit.Int("count", 1)));
						}
					}
				}
			}
							
			// The XP entry is added after the units, so it is part of the list that
			// FindSuitableSlot searches.
			Chest.AddPremiumXPResult(result, 3.0f);
			return result;
		}
		
		/// <summary>
		/// Convert operation to JSON object.
		/// </summary>
		/// <returns>Operation data.</returns>
		public override JObject ToJson()
		{
			return new JObject()
			{
				{"cost", _cost.ToJson()},
				{"timestamp", _timeStamp},
				{"type", type},
				{"serverId", _serverId},
				{"creature", _creature.name},
				{"minAmount", _minAmount},
				{"maxAmount", _maxAmount},
				{"amount", _amount},
				{"amountBuy", _amountBuy},
				{"initialProbability", _initialProbability},
				{"balance", _resourceBalance}
			};
		}

		/// <summary>
		/// Deserialize operation data from JSON object.
		/// </summary>
		/// <param name="json">Operation data.</param>
		public override void FromJson(JObject json)
		{
			GameCost.TryReadFromJson(json.Object("cost"), out _cost);
			_timeStamp = json.Long("timestamp");
			// A missing serverId reads as -1. That value then takes part in IdentifiedByJson,
			// Equals and GetHashCode.
			_serverId = json.Long("serverId", -1L);
			// The creature is restored by name, matching the name written by ToJson.
			_creature = CreatureMetadata.Find(json.String("creature"));
			_minAmount = json.Int("minAmount");
			_maxAmount = json.Int("maxAmount");
			_amount = json.Int("amount");
			_amountBuy = json.Int("amountBuy");
			_initialProbability = json.Bool("initialProbability");
			_resourceBalance = json.Object("balance");
		}

		/// <summary>
		/// Determines whether specified json is this operation.
		/// </summary>
		/// <returns><c>true</c> if this is the operation; otherwise, <c>false</c>.</returns>
		/// <param name="json">JSON data.</param>
		public override bool IdentifiedByJson(JObject json)
		{
			if (json == null)
				return false;
			
			// Identity is the type, timestamp and serverId. It must stay consistent with Equals,
			// because the save handler matches results with FindExchangeOperationByJson and then
			// Equals.
			return type == json.Int("type") && _timeStamp == json.Long("timestamp") && _serverId == json.Long("serverId");
		}

		/// <summary>
		/// Determines whether the specified <see cref="object"/> is equal to the current <see cref="CreatureChestOperation"/>.
		/// </summary>
		/// <param name="obj">The <see cref="object"/> to compare with the current <see cref="CreatureChestOperation"/>.</param>
		/// <returns><c>true</c> if the specified <see cref="object"/> is equal to the current
		/// <see cref="CreatureChestOperation"/>; otherwise, <c>false</c>.</returns>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			
			var op = obj as CreatureChestOperation;
			
			if (op == null)
				return false;
			
			return _serverId == op._serverId && _timeStamp == op._timeStamp;
		}
		
		/// <summary>
		/// Serves as a hash function for a <see cref="CreatureChestOperation"/> object.
		/// </summary>
		/// <returns>A hash code for this instance that is suitable for use in hashing algorithms and data structures such as a hash table.</returns>
		public override int GetHashCode()
		{
			// Combines exactly the fields compared in Equals, so equal operations hash alike.
			return _serverId.GetHashCode() ^ _timeStamp.GetHashCode();
		}
    }
}
