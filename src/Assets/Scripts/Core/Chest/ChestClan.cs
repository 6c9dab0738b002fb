using System;
using LitJson;
using RalteNex;
using PPTech;
using UnityEngine;
using Random = UnityEngine.Random;
using RalteNex;

namespace BravelandOnline.Core
{
	public class ChestClan : Chest
	{
		/// <summary>
		/// 259,200 seconds is 3 days.
		/// </summary>
		public const float ClanMemberDelaySeconds = 259200;
		private DateTime _timeEndChestUtc;
		private DateTime _prevTimeEndChestUtc;
		private DateTime _timeJoinClanUtc;
		private DateTime _currentActiveTo;
		private bool _isBeginner;
		private bool _isCollected;

		public int currentId { get; private set; }
		public long collectedId { get; private set; }
		
		public int MaxChestPerWeek
		{
			get
			{
				return GlobalSingleton<Player>.current.cache.clans.chestsTable.Length;
			}
		}

		public bool isBeginner
		{
			get
			{
				if(!_isBeginner)
					return false;
				// Lapses once the event end is more than 604,800 seconds (7 days) after joining,
				// and the cleared flag stays false.
				if((_currentActiveTo - _timeJoinClanUtc).TotalSeconds > 604800)
					return _isBeginner = false;
				return true;
			}
		}
		
		public bool isCollected
		{
			get
			{
				return _isCollected;
			}
		}

		public override string id
		{
			get
			{
				return "clan";
			}
		}

		public override string GetAdjective()
		{
			return Localization.GetMessage("ChestClan.Clan");
		}

		public void CollectChest(long id)
		{
			_isCollected = true;
			collectedId = id;
		}

		public void CollectChestRollback(long id)
		{
			// Marks the chest uncollected only if id matches the last collected id. collectedId
			// itself is kept.
			_isCollected = collectedId != id;
		}

		public override void ReadJson(JObject data)
		{
			currentId = data.Int("currentId", -1);
			collectedId = data.Int("collectedId", -1);
			_isBeginner = data.Bool("isBeginner", false);
			// A missing flag counts as collected, so no chest is offered by default.
			_isCollected = data.Bool("isCollected", true);
			_timeJoinClanUtc = data.DateTimeUtc("timeJoinClan", DateTime.MinValue);
			_timeEndChestUtc = data.DateTimeUtc("timeEndChest", DateTime.MinValue);
			_prevTimeEndChestUtc = data.DateTimeUtc("prevTimeEndChest", DateTime.MinValue);
		}

		public override void WriteJson(JObject data)
		{
			data["currentId"] = currentId;
			data["collectedId"] = collectedId;
			// Goes through the property, which may clear the beginner flag as it saves.
			data["isBeginner"] = isBeginner;
			data["isCollected"] = _isCollected;
			data["timeJoinClan"] = _timeJoinClanUtc;
			// Omitted while unset, matching ReadJson's MinValue default.
			if (_timeEndChestUtc != DateTime.MinValue)
			{
				data["timeEndChest"] = _timeEndChestUtc;
				data["prevTimeEndChest"] = _prevTimeEndChestUtc;
			}
		}

		public void UpdateChest(ChestClanEventBase currentEvent, ChestClanEventBase previousEvent)
		{
			// A pending end time adopts the current event and is then reset, so this branch runs
			// once per marker.
			if (_timeEndChestUtc != DateTime.MinValue)
			{
				currentId = currentEvent.id;
				_currentActiveTo = currentEvent.activeTo;
				if (_timeEndChestUtc < currentEvent.activeTo)
				{
					//process clan upgradding
					//previous event is going to update long before the current event gets new award
					//time on the server are synchronized
					//so if previous event isn't available anymore, it's okay to give the chest award
					//otherwise clan doesn't get any award
					_isCollected = !previousEvent.availableChest;
				}
				_timeEndChestUtc = DateTime.MinValue;
				GlobalSingleton<Player>.current.Save(false);
				return;
			}
			// The comparison against collectedId must use the old currentId, so it has to happen
			// before currentId is reassigned.
			if(currentId != currentEvent.id)
			{
				//if peviews event was done, but clan pretended as participant, chest get for this clan
				//but collectId equal or above than currentId, so player isn't able to get chest award, until chest award get other clan
				_isCollected = !previousEvent.availableChest || currentId == collectedId;
				_currentActiveTo = currentEvent.activeTo;
				currentId = currentEvent.id;
				GlobalSingleton<Player>.current.Save(false);
			}
		}

		public void JoinClan(int currentId, DateTime activeTo, DateTime timeJoinUtc, bool isFirstClan)
		{
			_timeJoinClanUtc = timeJoinUtc;
			_currentActiveTo = activeTo;
			this.currentId = currentId;
			_isCollected = true;
			// A beginner only when this is not the first clan and the join falls within 3 days of
			// the event end. Such a late join also counts this event as collected.
			_isBeginner = !isFirstClan && (activeTo - timeJoinUtc).TotalSeconds <= ClanMemberDelaySeconds;
			if ((activeTo - timeJoinUtc).TotalSeconds <= ClanMemberDelaySeconds)
				collectedId = currentId;
			GlobalSingleton<Player>.current.Save(false);
		}

		public void CreateClan()
		{
			_isBeginner = false;
			// -1 matches no event id, so the next UpdateChest treats the current event as new.
			currentId = -1;
			_isCollected = true;
		}

		/// <summary>
		/// Returns the index of the last threshold not above stars; the table is scanned as
		/// ascending. With [0, 10, 25], 12 stars gives 1, 30 gives 2, and fewer than the first
		/// entry gives -1.
		/// </summary>
		public int GetNumChest(int stars)
		{
			var chestsTable = GlobalSingleton<Player>.current.cache.clans.chestsTable;
			for (int i = 0; i < chestsTable.Length; ++i)
			{
				if (chestsTable[i] > stars)
					return i - 1;
			}
			return chestsTable.Length - 1;
		}
	}
}
