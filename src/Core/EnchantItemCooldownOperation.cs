using System;
using LitJson;
using RalteNex;

namespace BravelandOnline.Core
{
	/// <summary>
	/// Represents operation in the exchange of resources between player and the game server.
	/// </summary>
	public class EnchantItemCooldownOperation : ExchangeOperation
	{
		/// <summary>
		/// Type id used in JSON.
		/// </summary>
		public const int TypeId = 4;

		/// <summary>
		/// Holds operation timestamp.
		/// </summary>
		private long _timestamp;

		/// <summary>
		/// Id of the item.
		/// </summary>
		private string _item;

		/// <summary>
		/// Level of the enchanted item.
		/// </summary>
		private int _level;

		/// <summary>
		/// Slot where the item was enchanted.
		/// </summary>
		private string _slot;

		/// <summary>
		/// Cooldown for the enchant.
		/// </summary>
		private int _cooldown;
		
		/// <summary>
		/// Cost of the cooldown clear.
		/// </summary>
		private int _cost;
		
		/// <summary>
		/// Holds global enchant timestamp.
		/// </summary>
		private long _globalTimestamp;
		
		/// <summary>
		/// Holds local enchant timestamp.
		/// </summary>
		private long _localTimestamp;

		/// <summary>
		/// Holds local enchant recover time in UTC.
		/// </summary>
		private DateTime? _localRecoverUtc;

		/// <summary>
		/// Holds global enchant recover time in UTC.
		/// </summary>
		private DateTime? _globalRecoverUtc;

		/// <summary>
		/// Holds resource balance.
		/// </summary>
		private JObject _resourceBalance;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="EnchantItemCooldownOperation"/> class.
		/// </summary>
		/// <param name="item">Id of the enchanted item.</param>
		/// <param name="level">Enchanted item level.</param>
		/// <param name="slot">Enchant slot.</param>
		public EnchantItemCooldownOperation(long timestamp, string item, int level, string slot, int cooldown, int cost)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}
			
			_timestamp = timestamp;
			_item = item;
			_level = level;
			_slot = slot;
			_cooldown = cooldown;
			_cost = cost;
		}
		
		/// <summary>
		/// Loads operation from json
		/// </summary>
		/// <param name="json">Json.</param>
		public EnchantItemCooldownOperation(JObject json)
		{
			FromJson(json);
		}
		
		/// <summary>
		/// Gets the type.
		/// </summary>
		/// <value>The type.</value>
		public override int type
		{
			get
			{
				return EnchantItemCooldownOperation.TypeId;
			}
		}
				
		/// <summary>
		/// Spends diamonds of the player and clears the enchant cooldowns.
		/// </summary>
		public override bool Apply()
		{
			var player = GlobalSingleton<Player>.current;
			
			if (!player.SpendDiamonds(_cost, "EnchantCooldown", "Apply"))
				return false;
			
			float timeLeft;
			// A running global cooldown is saved as an absolute UTC recover time plus its
			// timestamp, then cleared. Rollback can then restore only what would still remain.
			// Example: 120 s left at Apply and rollback 50 s later restores 70 s.
			if (player.GetItemsEnchantCooldown(out timeLeft, out _globalTimestamp))
			{
				_globalRecoverUtc = DateTime.UtcNow.AddSeconds(timeLeft);
				player.SetItemsEnchantCooldown(0.0f, 0L);
			}
			else
				_globalRecoverUtc = null;
			
			var item = player.GetItem(Item.Find(_item));
			
			// If the player lacks the item, the local recover fields keep their current values.
			if (item != null)
			{
				PlayerItemEnchantData enchant;
				if (item.GetEnchant(_slot, out enchant))
				{
					_localTimestamp = enchant.clientTimestamp;
					_localRecoverUtc = DateTime.UtcNow.AddSeconds(enchant.timeLeft);
					item.RemoveEnchant(_slot);
				}
				else
				{
					_localTimestamp = 0L;
					_localRecoverUtc = null;
				}
			}

			long spent, earned;
			GlobalSingleton<Player>.current.TotalDiamondsSpendings(out spent, out earned);
			_resourceBalance = new JObject(2);
			_resourceBalance["diamondsSpent"] = spent;
			_resourceBalance["diamondsEarned"] = earned;
			
			var log = new JObject(6);
			// Diamonds are logged as negative here and as positive in Rollback.
			log["diamonds"] = -_cost;
			log["timestamp"] = _timestamp;
			log["item"] = _item;
			log["slot"] = _slot;
			log["cooldown"] = _cooldown;
			log["balance"] = _resourceBalance;
			player.LogAction("operations.enchantItemCooldownApply", log);

			return true;
		}
		
		/// <summary>
		/// Returns diamonds to the player and restores the enchant cooldowns.
		/// </summary>
		public override void Rollback()
		{
			var player = GlobalSingleton<Player>.current;
			
			player.AddDiamonds(_cost, "EnchantCooldown", "Rollback");
			
			if (_globalRecoverUtc != null)
			{
				// The global cooldown is restored only if time remains and no longer cooldown is
				// already running, so Rollback never shortens it.
				float timeLeft = (float)_globalRecoverUtc.Value.Subtract(DateTime.UtcNow).TotalSeconds;
				
				if (timeLeft > 0.0f)
				{
					float leftTimeLeft;
					long leftTimestamp;
					if (!player.GetItemsEnchantCooldown(out leftTimeLeft, out leftTimestamp) || timeLeft > leftTimeLeft)
					{
						player.SetItemsEnchantCooldown(timeLeft, _globalTimestamp);
					}
				}
			}
			
			if (_localRecoverUtc != null)
			{
				PlayerItemData item;
				if ((item = player.GetItem(Item.Find(_item))) != null)
				{
					float timeLeft = (float)_localRecoverUtc.Value.Subtract(DateTime.UtcNow).TotalSeconds;
				    
					if (timeLeft > 0.0f)
					{
						PlayerItemEnchantData enchant;
						// Same rule for the slot: it is restored only if the slot has no enchant
						// or a shorter one.
						if (!item.GetEnchant(_slot, out enchant) || enchant.timeLeft < timeLeft)
						{
							item.SetEnchant(_slot, _localTimestamp, timeLeft);
						}
					}
				}
			}

			var log = new JObject(5);
			log["diamonds"] = _cost;
			log["timestamp"] = _timestamp;
			log["item"] = _item;
			log["slot"] = _slot;
			GlobalSingleton<Player>.current.LogAction("operations.enchantItemCooldownRollBack", log);
		}

		/// <summary>
		/// Convert operation to JSON object.
		/// </summary>
		/// <returns>Operation data.</returns>
		public override JObject ToJson()
		{
			var obj = new JObject(12);
			obj.Add("timestamp", _timestamp);
			obj.Add("type", type);
			obj.Add("item", _item);
			obj.Add("level", _level);
			obj.Add("slot", _slot);
			obj.Add("cost", _cost);
			obj.Add("cooldown", _cooldown);
			// The recover fields are written only when set. FromJson uses the presence of the
			// recover key to decide between a value and null.
			if (_localRecoverUtc != null)
			{
				obj.Add("localRecoverUtc", _localRecoverUtc.Value);
				obj.Add("localTimestamp", _localTimestamp);
			}
			if (_globalRecoverUtc != null)
			{
				obj.Add("globalRecoverUtc", _globalRecoverUtc.Value);
				obj.Add("globalTimestamp", _globalTimestamp);
			}
			obj.Add("balance", _resourceBalance);
			
			return obj;
		}

		/// <summary>
		/// Deserialize operation data from JSON object.
		/// </summary>
		/// <param name="json">Operation data.</param>
		public override void FromJson(JObject json)
		{
			_timestamp = json.Long("timestamp");
			// A missing item reads as an empty string instead of null.
			_item = json.String("item") ?? string.Empty;
			_level = json.Int("level");
			_slot = json.String("slot");
			_cost = json.Int("cost");
			_cooldown = json.Int("cooldown");

			var val = json.Value("localRecoverUtc");
			if (val != null)
			{
				_localRecoverUtc = json.DateTimeUtc("localRecoverUtc");
				_localTimestamp = json.Long("localTimestamp");
			}
			else
			{
				_localRecoverUtc = null;
				_localTimestamp = 0L;
			}
			
			val = json.Value("globalRecoverUtc");
			if (val != null)
			{
				_globalRecoverUtc = json.DateTimeUtc("globalRecoverUtc");
				_globalTimestamp = json.Long("globalTimestamp");
			}
			else
			{
				_globalRecoverUtc = null;
				_globalTimestamp = 0L;
			}
			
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
			
			// Identity is the type and timestamp only. Two operations of this type stamped in the
			// same tick are indistinguishable.
			return type == json.Int("type") && _timestamp == json.Long("timestamp");
		}

		/// <summary>
		/// Determines whether the specified <see cref="object"/> is equal to the current <see cref="EnchantItemCooldownOperation"/>.
		/// </summary>
		/// <param name="obj">The <see cref="object"/> to compare with the current <see cref="EnchantItemCooldownOperation"/>.</param>
		/// <returns><c>true</c> if the specified <see cref="object"/> is equal to the current
		/// <see cref="EnchantItemCooldownOperation"/>; otherwise, <c>false</c>.</returns>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			
			var op = obj as EnchantItemCooldownOperation;
			
			if (op == null)
				return false;
			
			return _timestamp == op._timestamp;
		}

		public bool Equals(EnchantItemCooldownOperation op)
		{
			if (op == null)
				return false;
			
			return _timestamp == op._timestamp;
		}

		/// <summary>
		/// Serves as a hash function for a <see cref="EnchantItemCooldownOperation"/> object.
		/// </summary>
		/// <returns>A hash code for this instance that is suitable for use in hashing algorithms and data structures such as a hash table.</returns>
		public override int GetHashCode()
		{
			return _timestamp.GetHashCode();
		}
	}
}
