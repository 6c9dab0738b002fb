/*
 * Records an enchant that raises one item from a given level, charging a GameCost that can be
 * refunded until the server answers. Apply spends the cost and, when cooldowns were loaded from
 * JSON, starts a slot timer and the shared enchant timer, both stamped with this operation's
 * timestamp. Rollback refunds the cost and clears only the timers that still carry that stamp.
 * Consume passes the server reply to ConsumeInternal, which upgrades the item and picks success,
 * failure or ignore; consumed subscribers may then edit that outcome before it is logged and shown
 * in a popup.
 */
using System;
using LitJson;
using PPTech;
using RalteNex;

namespace BravelandOnline.Core
{
	public class EnchantItemOperation : ExchangeOperation
	{
		public const int TypeId = 3;

		/// <summary>
		/// Passed by reference to consumed subscribers, who may change any field before Consume
		/// logs it; the popup is skipped when ignore is true or showNotification is false.
		/// </summary>
		public struct ConsumedEventData
		{
			public bool success;

			public bool ignore;

			public bool showNotification;
		}

		public delegate void ConsumedEventDelegate(ref ConsumedEventData data);

		public event ConsumedEventDelegate consumed;

		private long _timeStamp;

		private string _item;

		private int _level;

		private GameCost _cost;

		private string _slot;

		/// <summary>
		/// Slot and shared cooldowns in seconds are assigned only by FromJson, so on an instance
		/// from the parameter constructor both stay zero and Apply starts no timers.
		/// </summary>
		private float _cooldown;

		private float _globalCooldown;

		private JObject _resourceBalance;

		public GameCost cost
		{
			get
			{
				return _cost;
			}
		}

		public override int type
		{
			get
			{
				return EnchantItemOperation.TypeId;
			}
		}

		public EnchantItemOperation(long timestamp, string item, int level, string slot, GameCost cost)
		{
			// Null is rejected here and FromJson turns a missing item into an empty string, so
			// _item is never null when Equals or GetHashCode use it.
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}
			_timeStamp = timestamp;
			_item = item;
			_level = level;
			_slot = slot;
			_cost = cost;
		}

		public EnchantItemOperation(JObject json)
		{
			FromJson (json);
		}

		public override bool Apply()
		{
			var player = GlobalSingleton<Player>.current;

			// A failed spend returns false before any timer, balance or log is touched.
			if (!player.Spend(_cost, "Enchant", "Apply"))
				return false;

			if (_cooldown > 0.0f)
			{
				var item = player.GetItem(Item.Find(_item));
				
				if (item != null)
				{
					item.SetEnchant(_slot, _timeStamp, _cooldown);
				}
			}
			
			if (_globalCooldown > 0.0f)
			{
				float timeLeft;
				long globalTimestamp;
				
				// The longer shared cooldown wins: with 30 s already left, a _globalCooldown of 20
				// changes nothing, while 40 replaces the timer and stamps it with this operation.
				if (!player.GetItemsEnchantCooldown(out timeLeft, out globalTimestamp) || _globalCooldown > timeLeft)
				{
					player.SetItemsEnchantCooldown(_globalCooldown, _timeStamp);
				}
			}

			long spent, earned;
			
			_resourceBalance = new JObject(2);
			if (_cost.currency == GameCurrency.Gold)
			{
				player.TotalGoldSpendings(out spent, out earned);
				_resourceBalance["goldSpent"] = spent;
				_resourceBalance["goldEarned"] = earned;
			}
			else if (_cost.currency == GameCurrency.Diamonds)
			{
				player.TotalDiamondsSpendings(out spent, out earned);
				_resourceBalance["diamondsSpent"] = spent;
				_resourceBalance["diamondsEarned"] = earned;
			}
						
			var log = new JObject(6);
			_cost.AddToLog(log, true);
			log["timestamp"] = _timeStamp;
			log["item"] = _item;
			log["level"] = _level;
			log["slot"] = _slot;
			log["balance"] = _resourceBalance;
			player.LogAction("operations.enchantItemApply", log);

			return true;
		}

		public override void Rollback()
		{
			var player = GlobalSingleton<Player>.current;
			
			player.ReturnCost(_cost);

			PlayerItemEnchantData enchant;
			var item = player.GetItem(Item.Find(_item));
			// A slot timer with another client timestamp was started by a different enchant and is
			// kept.
			if (item != null && item.GetEnchant(_slot, out enchant) && enchant.clientTimestamp == _timeStamp)
			{
				item.RemoveEnchant(_slot);
			}
			
			float timeLeft;
			long globalTimestamp;
			// The shared cooldown is cleared only while it still carries this operation's
			// timestamp.
			if (player.GetItemsEnchantCooldown(out timeLeft, out globalTimestamp) && globalTimestamp == _timeStamp)
			{
				player.SetItemsEnchantCooldown(0.0f, 0L);
			}

			var log = new JObject(5);
			_cost.AddToLog(log, false);
			log["timestamp"] = _timeStamp;
			log["item"] = _item;
			log["level"] = _level;
			log["slot"] = _slot;
			player.LogAction("operations.enchantItemRollBack", log);
		}

		public override bool Consume(JObject json)
		{
			var consumedData = new ConsumedEventData();
			// needLog is false only when the player's item is below _level; success then stays
			// false and ignore stays true, so nothing is logged, no popup appears and Consume
			// returns false.
			bool needLog = ConsumeInternal(json, out consumedData.success, out consumedData.ignore);
			consumedData.showNotification = true;
			
			if (this.consumed != null)
				this.consumed(ref consumedData);

			if (needLog)
			{
				var log = new JObject(5);
				// ignore takes precedence over success in the logged result.
				log["result"] = consumedData.ignore ? "ignored" : (consumedData.success ? "success" : "failure");
				log["timestamp"] = _timeStamp;
				log["item"] = _item;
				log["level"] = _level;
				log["slot"] = _slot;
				GlobalSingleton<Player>.current.LogAction("operations.enchantItemConsume", log);
			}
			
			if (consumedData.showNotification && !consumedData.ignore)
			{
				Item item;
				if ((item = Item.Find(_item)) != null)
				{
					var data = GlobalSingleton<Player>.current.GetItem(item);
					if (consumedData.success)
					{
						CommonUI.current.MakeInfoPopup(
							string.Format("<color=#{1}>{0}</color>",
				              Localization.GetMessage("EnchantItemOperation.Success"),
								CommonUI.current.positiveColor.ToHex()),
							string.Format(Localization.GetMessage("EnchantItemOperation.Enchant"), item.GetTitle(data)),
							PPSpriteBundle.Load("CommonUI"),
							"galka"
						);
					}
					else
					{
						CommonUI.current.MakeInfoPopup(
							string.Format("<color=#{1}>{0}</color>",
				              Localization.GetMessage("EnchantItemOperation.Fail"),
								CommonUI.current.negativeColor.ToHex()),
							string.Format(Localization.GetMessage("EnchantItemOperation.FailEnchant"), item.GetTitle(data)),
							PPSpriteBundle.Load("SpellsNew"),
							"spell_darkness_blackspot"
						);
					}
				}
			}
			
			return needLog;
		}

		private bool ConsumeInternal(JObject json, out bool success, out bool ignore)
		{
			// With these defaults, every early return below counts as ignored unless the branch
			// sets otherwise.
			success = false;
			ignore = true;
			
			// A server rejection counts as a failure rather than ignored, so the failure popup is
			// shown and the reply is logged.
			if (!json.Bool("success"))
			{
				ignore = false;
				return true;
			}
			
			float timeLeft;
			long globalTimestamp;
			if (GlobalSingleton<Player>.current.GetItemsEnchantCooldown(out timeLeft, out globalTimestamp))
			{
				// The shared cooldown ends when this operation set it or when the server sends
				// resetGlobalTime.
				if (globalTimestamp == _timeStamp || json.Bool("resetGlobalTime"))
				{
					GlobalSingleton<Player>.current.SetItemsEnchantCooldown(0.0f, 0L);
				}
			}
			
			Item item = Item.Find(_item);
			if (!item)
				return true;
			
			if (_level < 0 || _level >= item.upgradeLevels)
				return true;
			
			PlayerItemData itemData = GlobalSingleton<Player>.current.GetItem(item);
			
			// Example with _level 2: an item already at level 3 is ignored, one at level 1 returns
			// false below, and one at level 2 is upgraded.
			if (itemData == null || itemData.level > _level)
				return true;
			
			if (itemData.level < _level)
				return false;
			
			GlobalSingleton<Player>.current.UpgradeItem(itemData);
			
			PlayerItemEnchantData enchant;
			// The slot timer is removed only if this operation started it.
			if (itemData.GetEnchant(_slot, out enchant) && enchant.clientTimestamp == _timeStamp)
			{
				itemData.RemoveEnchant(_slot);
			}
			
			success = true;
			ignore = false;
			
			return true;
		}

		public override JObject ToJson()
		{
			var obj = new JObject(9);
			obj.Add("timestamp", _timeStamp);
			obj.Add("type", type);
			obj.Add("item", _item);
			obj.Add("level", _level);
			obj.Add("slot", _slot);
			obj.Add("cost", _cost.ToJson());
			obj.Add("cooldown", _cooldown);
			obj.Add("globalCooldown", _globalCooldown);
			obj.Add("balance", _resourceBalance);
			return obj;
		}

		public override void FromJson(JObject json)
		{
			_timeStamp = json.Long("timestamp");
			_item = json.String("item") ?? string.Empty;
			_level = json.Int("level");
			_slot = json.String("slot");
			GameCost.TryReadFromJson(json.Object("cost"), out _cost);
			_cooldown = json.Float("cooldown");
			_globalCooldown = json.Float("globalCooldown");
			_resourceBalance = json.Object("balance");
		}

		public override bool IdentifiedByJson(JObject json)
		{
			if (json == null)
				return false;
			
			// Including the item keeps two enchants stamped with the same timestamp apart.
			return type == json.Int("type") && _timeStamp == json.Long("timestamp") && _item == json.String("item");
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			
			var op = obj as EnchantItemOperation;
			
			if (op == null)
				return false;
			
			return _item == op._item && _timeStamp == op._timeStamp;
		}

		public bool Equals(EnchantItemOperation op)
		{
			if (op == null)
				return false;
			
			return _item == op._item && _timeStamp == op._timeStamp;
		}

		public override int GetHashCode()
		{
			// Combines the same two fields that Equals compares, so equal operations hash alike.
			return _item.GetHashCode() ^ _timeStamp.GetHashCode();
		}

	}
}
