/*
 * Sends a number of the player's creatures to the clan in exchange for a gold reward, as an
 * operation that can be applied, rolled back and stored as JSON. Apply gifts the units, pays the
 * reward and logs how many of that creature remain. Rollback takes the gold back and restores the
 * units. The operation is identified by timestamp and server id.
 */
using System;

using LitJson;

namespace BravelandOnline.Core
{
	public class ClanCreatureSendOperation: ExchangeOperation
	{
		public const int TypeId = 12;

		CreatureMetadata _creature;
		/// <summary>
		/// Gold paid to the player by Apply and taken back by Rollback.
		/// </summary>
		public int _goldReward;
		int _amount;
		long _timeStamp;
		long _serverId;

		public ClanCreatureSendOperation(long timestamp, long serverId, CreatureMetadata creature, int amount, int goldReward)
		{
			_creature = creature;
			_amount = amount;
			_goldReward = goldReward;
			_timeStamp = timestamp;
			_serverId = serverId;
		}

		public ClanCreatureSendOperation(JObject json)
		{
			FromJson(json);
		}

		// Operation type
		public override int type => TypeId;

		// Perform operation
		public override bool Apply()
		{
			// If the units cannot be gifted, the player sees a localized alert and the reward is
			// never paid.
			if(!Player.current.GiftUnits(_creature, _amount))
			{
				AlertPopup.Create(RalteNex.Localization.GetMessage("ClanCreatureOperation.CreatureLack"));
				return false;
			}

			Player.current.AddGold(_goldReward);
            // Looked up after the gift, so the logged creatureCount is what remains; for example,
            // 10 units before sending 3 gives 7.
            PlayerUnitData unit = Player.current.GetAvaliableUnit(_creature.name);
      
			JObject itemData = new JObject();
			itemData["gold"] = _goldReward;
			itemData["timestamp"] = _timeStamp;
			itemData["serverId"] = _serverId;
			itemData["creature"] = _creature.name;
			itemData["amount"] = _amount;
            // No remaining unit record is logged as 0.
            itemData["creatureCount"] = unit != null ? unit.amount : 0;

			Player.current.LogAction("operations.clanCreatureSendApply", itemData);
			return true;
		}

		// Undo operation
		public override void Rollback()
		{
			// Units are restored even when the gold cannot be taken back.
			bool success = Player.current.SpendGold(_goldReward);
			Player.current.AddUnits(_creature, _amount, true);
			JObject itemData = new JObject();
			// The negative gold amount is logged only when the spend succeeded.
			if(success)
				itemData["gold"] = -_goldReward;
			itemData["timestamp"] = _timeStamp;
			itemData["serverId"] = _serverId;
			itemData["creature"] = _creature.name;
			itemData["amount"] = _amount;
			Player.current.LogAction("operations.clanCreatureSendRollBack", itemData);
		}

		// Serialize operation to JSON
		public override JObject ToJson()
		{
			JObject json = new JObject();
			json.Add("timestamp", _timeStamp);
			json.Add("type", type);
			json.Add("creature", _creature.name);
			json.Add("amount", _amount);
			json.Add("goldReward", _goldReward);
			json.Add("serverId", _serverId);
			return json;
		}

		// Parse JSON structure
		public override void FromJson(JObject json)
		{
			_timeStamp = json["timestamp"].Long();
			// Missing reward or amount defaults to 0; an unknown creature name leaves _creature as
			// whatever Find returns for it.
			_goldReward = json["goldReward"].Int(0);
			_amount = json["amount"].Int(0);
			_creature = CreatureMetadata.Find(json["creature"].String());
			_serverId = json["serverId"].Long(-1);
		}

		public override bool IdentifiedByJson(JObject json)
		{
			if (json == null)
				return false;
			return type == json["type"].Int() && _timeStamp == json["timestamp"].Long() && _serverId == json["serverId"].Long();
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			ClanCreatureSendOperation op = obj as ClanCreatureSendOperation;
			if (op == null)
				return false;
			return _serverId == op._serverId && _timeStamp == op._timeStamp;
		}

		/// <summary>
		/// Typed overload with the same server id and timestamp rule as Equals(object), matching
		/// the XOR hash below.
		/// </summary>
		public bool Equals(ClanCreatureSendOperation op)
		{
			if (op == null)
				return false;
			return _serverId == op._serverId && _timeStamp == op._timeStamp;
		}

		public override int GetHashCode()
		{
			return _serverId.GetHashCode() ^ _timeStamp.GetHashCode();
		}
	}
}
