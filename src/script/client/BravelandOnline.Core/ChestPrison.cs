/*
 * Sells a prison chest for gold that gives one creature and, from level 5, an XP reward, then
 * stays locked until a cooldown passes. Every opening raises the next price and cooldown through
 * _chestsOpened, and Step counts elapsed time until isAvailable turns back on. WriteJson and
 * ReadJson save and restore the availability flag, the open count and, only while the chest is
 * locked, the elapsed time.
 */
using System;
using System.Collections.Generic;
using LitJson;
using RalteNex;

namespace BravelandOnline.Core
{
	public class ChestPrison: Chest
	{
		public const int CreatureSlots = 1;
		private const int CommonWeight  = 1000;
		private const int RareWeight    = 200;
		private const int EliteWeight   = 30;
		private const int LegendWeight  = 3;
		private const bool CreaturesCanDuplicate        = false;


		private const int CostBase      = 200;
		private const int CostIncrement = 100;
		
		private const float CooldownBase      = 1800.0f;
		private const float CooldownIncrement = 60.0f;

		private int     _chestsOpened;
		private float   _timeSinceChest;

		public override string id
		{
			get { return "prison"; }
		}

		public bool isAvailable
		{
			get;
			protected set;
		}

		public float cooldown
		{
			// The wait grows with each opening: after 2 openings it is 1800 + 2*60 = 1920 seconds,
			// and the price below is 200 + 2*100 = 400 gold.
			get { return CooldownBase + _chestsOpened*CooldownIncrement; }
		}

		public int cost
		{
			get { return CostBase + _chestsOpened*CostIncrement; }
		}

		public int secondsToChest
		{
			get { return UnityEngine.Mathf.Max(0, UnityEngine.Mathf.RoundToInt(this.cooldown - this._timeSinceChest)); }
		}

		public DateTime unlockTimeUtc
		{
			get
			{
				if (this.isAvailable) return System.DateTime.MinValue;
				return System.DateTime.UtcNow + TimeSpan.FromSeconds(this.secondsToChest);
			}

			set
			{
				// A time still in the future leaves the state unchanged; a past or present time
				// unlocks the chest and clears the timer.
				if (System.DateTime.UtcNow < value) return;

				this.isAvailable = true;
				this._timeSinceChest = 0.0f;
			}
		}

		public override string GetAdjective ()
		{
			return RalteNex.Localization.GetMessage("ChestPrison.Prison");
		}

		public List<ChestResult> Consume()
		{
			var  cost = this.cost;
			// Returns null and changes nothing when the chest is locked or the gold can't be
			// spent. The cost is read before _chestsOpened grows, so the logged price is the one
			// actually paid.
			if (!this.isAvailable || !Player.current.SpendGold(cost)) return null;

			this._timeSinceChest = 0.0f;
			this.isAvailable = false;
			++this._chestsOpened;

			var  result = new List<ChestResult>(2);
			var  candidatePool = CreatureMetadata.FindFilterSortUnlocked(c => c.minLevel <= Player.current.level
			                                                             && Player.current.GetFaction(c.faction) != null
			                                                             && (int)c.rareness <= (int)CreatureRareness.Legend,
			                                                             (a, b) => (int)a.rareness - (int)b.rareness);
			for (var i = 0; i < ChestPrison.CreatureSlots; ++i)
			{
				// The roll is out of 1233: under 1000 gives Common, 1000-1199 Rare, 1200-1229
				// Elite and the rest Legend. For example, 1210 becomes 210 and then 10, which is
				// under 30, so the result is Elite.
				var  rand = Player.current.GetRandomValue(4, 0, CommonWeight + RareWeight + EliteWeight + LegendWeight);
				var  rareness = 0;
				if (rand < CommonWeight) rareness = (int)CreatureRareness.Common;
				else
				{
					rand -= CommonWeight;
					if (rand < RareWeight) rareness = (int)CreatureRareness.Rare;
					else
					{
						rand -= RareWeight;
						if (rand < EliteWeight) rareness = (int)CreatureRareness.Elite;
						else rareness = (int)CreatureRareness.Legend;
					}
				}

				// The pool is sorted by rareness, so each rareness forms one contiguous run. If
				// the rolled run is empty, the loop steps down one rareness; if even Common is
				// empty, the slot gives nothing.
				for (; rareness >= (int)CreatureRareness.Common; --rareness)
				{
					var  start = Utilities.BinarySearchFirst(candidatePool, rareness, (c,v) => (int)c.rareness - v);
					if (start < 0) continue;
					// A negative end is turned into its complement and used as the end of the run.
					var  end = Utilities.BinarySearchFirst(candidatePool, rareness + 1, (c,v) => (int)c.rareness - v);
					if (end < 0) end = ~end;
					if (end <= start) continue;

					var  index = Player.current.GetRandomValue(4, start, end);
					var  creature = candidatePool[index];
					candidatePool.RemoveAt(index);
					result.Add(new ChestResultUnit(creature, 1));
					break;
				}
			}

			if (Player.current.level >= 5.0f) AddXPResult(result, 0.5f);

			Utilities.Shuffle(result);
			for (var i = 0; i < result.Count; ++i) result[i].Apply();

			var log = new JObject(2)
			{
				{ "id", "prison" },
				{ "cost", cost },
				{ "gold", -cost }
			};
			Chest.FillLog(log, result);
			Player.current.LogAction("chest", log);
			return result;
		}

		public override void Step(float dt)
		{
			if (this.isAvailable) return;

			this._timeSinceChest += dt;
			if (this._timeSinceChest < this.cooldown) return;

			this._timeSinceChest = 0.0f;
			this.isAvailable = true;
		}

		public override void WriteJson(JObject data)
		{
			data["available"] = this.isAvailable;
			data["opened"] = this._chestsOpened;
			if (!this.isAvailable) data["time"] = this._timeSinceChest;
		}

		public override void ReadJson(JObject data)
		{
			if (data == null)
			{
				this.isAvailable = true;
				this._chestsOpened = 0;
				this._timeSinceChest = 0.0f;
				return;
			}

			this.isAvailable = data.Bool("available");
			// Loaded values are clamped at zero, and the timer is dropped when the chest was saved
			// as available. Null data gives a fresh, open chest.
			this._chestsOpened = UnityEngine.Mathf.Max(0, data.Int("opened"));
			this._timeSinceChest = this.isAvailable? 0.0f: Math.Max(0.0f, data.Float("time"));
		}
	}
}
