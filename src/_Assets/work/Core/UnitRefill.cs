/*
 * Keeps a shop of six unit slots, each offering one creature from a rareness band with an amount,
 * and rerolls them on a daily schedule (next UTC midnight plus five minutes) or on a paid refresh
 * whose price grows with each use. Each slot subclass decides which creatures qualify and which
 * rareness to roll; a slot stays empty until the player owns enough units of its band. Step and
 * secondsToRefresh track the schedule, while TryRefresh reserves an exchange operation with the
 * remote server and, when that fails, rerolls locally through OfflineRefresh, which repeats
 * UpdateSlots until at least three slots change. WriteJson and ReadJson persist the schedule,
 * prices and slot contents keyed by slot id.
 */
using LitJson;
using System;
using System.Collections;
using RalteNex;
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BravelandOnline.Core;

namespace BravelandOnline.Core
{
    public sealed class UnitRefill
    {
        /// <summary>
        /// A paid refresh made with less than this left before the scheduled refresh moves the
        /// schedule to the next day and resets prices.
        /// </summary>
        private static readonly TimeSpan MinTimeToUpdate = new TimeSpan(2, 0, 0);
        /// <summary>
        /// Offset after UTC midnight at which the daily refresh falls.
        /// </summary>
        private static readonly TimeSpan RefreshTime = new TimeSpan(0, 5, 0);
        /// <summary>
        /// Cap on reroll attempts in OfflineRefresh when too few slots change.
        /// </summary>
        private const int MaxCountPaidUpdate = 30;
        /// <summary>
        /// A reroll counts as successful only when at least this many previously filled slots now
        /// hold a different creature.
        /// </summary>
        private const int MinCountDifferentUnit = 3;

        /// <summary>
        /// Price pair for paid refreshes, reset together: each paid refresh adds the previous price
        /// to the current one, e.g. 50/30 becomes 80/50, then 130/80.
        /// </summary>
        private const int FirstPrice = 50;
        private const int ZeroPrice = 30;
        private int _previousCost;
        public int costForUpdate;

        /// <summary>
        /// Entry slot: common creatures with minLevel at most 2, preferring the player's current
        /// faction; it does not apply bannedUnitName.
        /// </summary>
        private class BasicSlot : Slot
        {
            public BasicSlot()
            {
                id = "basic";
                unitsAdjective = Localization.GetMessage("UnitRefill.Normal");
                minRareness = maxRareness = CreatureRareness.Common;

                unitsToUnlock = 2;
                basicUnitMinLevel = 2;
            }
            public int basicUnitMinLevel { get; protected set; }

            protected override List<CreatureMetadata> GetAvailableCreatures()
            {
                var result = CreatureMetadata.FindFilterSortUnlocked(c => c.minLevel <= Player.current.level && Player.current.GetAvaliableUnit(c.name) != null && c.faction != CreatureFaction.Unknown && c.faction == Player.current.currentFaction.faction && c.minLevel <= basicUnitMinLevel && c.rareness <= minRareness, (a, b) => a.rareness - b.rareness);
                // Falls back to every known faction when the player's own faction has no
                // qualifying creature.
                if (result.Count == 0)
                {
                    result = CreatureMetadata.FindFilterSortUnlocked(c => c.minLevel <= Player.current.level && Player.current.GetAvaliableUnit(c.name) != null && c.faction != CreatureFaction.Unknown && c.minLevel <= basicUnitMinLevel && c.rareness <= minRareness, (a, b) => a.rareness - b.rareness);
                }

                return result;
            }

            protected override void UpdateRarenessText()
            {
                unitsAdjective = Localization.GetMessage("UnitRefill.Normal");
            }
        }

        private class CommonSlot : Slot
        {
            public CommonSlot()
            {
                id = "common";
                unitsAdjective = Localization.GetMessage("UnitRefill.Normal");
                minRareness = maxRareness = CreatureRareness.Common;

                unitsToUnlock = 4;
            }

            /// <summary>
            /// Common creatures not banned by the preceding slot.
            /// </summary>
            protected override List<CreatureMetadata> GetAvailableCreatures()
            {
                return CreatureMetadata.FindFilterSortUnlocked(c => c.minLevel <= Player.current.level && Player.current.GetAvaliableUnit(c.name) != null && c.className != bannedUnitName && c.faction != CreatureFaction.Unknown && c.rareness >= minRareness && c.rareness <= maxRareness, (a, b) => a.rareness - b.rareness);
            }

            protected override void UpdateRarenessText()
            {
                unitsAdjective = Localization.GetMessage("UnitRefill.Normal");
            }
        }

        private class RareSlot : Slot
        {
            public RareSlot(int _unitsToUnlock, string _id)
            {
                id = _id;
                unitsAdjective = Localization.GetMessage("UnitRefill.Rare");
                minRareness = maxRareness = CreatureRareness.Rare;

                unitsToUnlock = _unitsToUnlock;
            }

            protected override void UpdateRarenessText()
            {
                unitsAdjective = Localization.GetMessage("UnitRefill.Rare");
            }
        }

        /// <summary>
        /// Rolls between Elite and Legend, weighting Legend more the more legend units the player
        /// already owns.
        /// </summary>
        private class EliteSlot : Slot
        {
            public EliteSlot(int _unitsToUnlock, string _id)
            {
                id = _id;
                unitsAdjective = Localization.GetMessage("UnitRefill.Elite");
                minRareness = CreatureRareness.Elite;
                maxRareness = CreatureRareness.Legend;

                unitsToUnlock = _unitsToUnlock;
            }

            protected override void UpdateRarenessText()
            {
                unitsAdjective = Localization.GetMessage("UnitRefill.Elite");
            }

            private const int EliteWeightBase = 1500;
            private const int EliteWeightInc = 30;
            private const int LegendWeightBase = 10;
            private const int LegendWeightInc = 40;
            private const int NoLegendNum = 1;

            /// <summary>
            /// With legendCount 0 or 1 the result is always Elite; with 2, weights are 1500 + 60 =
            /// 1560 and 10 + 80 = 90, so Legend comes up when the roll over 1650 lands at 1560 or
            /// above.
            /// </summary>
            protected override CreatureRareness GetRandomRareness()
            {
                var players = Player.current;
                int legendCount = 0;
                var unitsAvaliable = players.unitsAvailable;
                for (int i = 0; i < unitsAvaliable.Count; i++)
                {
                    var unit = unitsAvaliable[i];
                    var cmUnit = CreatureMetadata.Find(unit.name);
                    if (cmUnit && cmUnit.rareness == CreatureRareness.Legend)
                        ++legendCount;
                }
                int weightElite = EliteWeightBase + EliteWeightInc * legendCount;
                int weightLegend = LegendWeightBase + LegendWeightInc * legendCount;
                if (legendCount <= NoLegendNum)
                {
                    return CreatureRareness.Elite;
                }
                return players.GetRandomValue(0, 0, weightElite + weightLegend) < weightElite ? CreatureRareness.Elite : CreatureRareness.Legend;
            }
        }

        /// <summary>
        /// Elite-only band, further limited to creature class names listed in
        /// Tables.OfflineCreatures.
        /// </summary>
        private class EliteSlotOnly : Slot
        {
            public EliteSlotOnly(int _unitsToUnlock, string _id)
            {
                id = _id;
                unitsAdjective = Localization.GetMessage("UnitRefill.Elite");
                minRareness = CreatureRareness.Elite;
                maxRareness = CreatureRareness.Elite;

                unitsToUnlock = _unitsToUnlock;
            }

            protected override void UpdateRarenessText()
            {
                unitsAdjective = Localization.GetMessage("UnitRefill.Elite");
            }

            protected override List<CreatureMetadata> GetAvailableCreatures()
            {
                return CreatureMetadata.FindFilterSortUnlocked(c => c.minLevel <= Player.current.level && Player.current.GetAvaliableUnit(c.name) != null && c.className != bannedUnitName && Tables.OfflineCreatures.Contains(c.className) && c.faction != CreatureFaction.Unknown && c.rareness >= minRareness && c.rareness <= maxRareness, (a, b) => a.rareness - b.rareness);
            }
        }

        /// <summary>
        /// Shared slot logic: holds the unlock threshold, rareness band and banned name that the
        /// subclasses configure, and implements rolling, persistence and locked text.
        /// </summary>
        private abstract class Slot : UnitRefillSlot
        {
            private const int LeadershipMax = 1000;
            private const float LeadershipFactor = 0.3f;
            /// <summary>
            /// Set by UpdateSlots before each Refresh so a slot does not repeat the creature of an
            /// earlier slot.
            /// </summary>
            public string bannedUnitName;

            #region ctor

            protected Slot()
            {
            }

            #endregion

            #region public
            #region public override

            public string id
            {
                get;
                protected set;
            }

            public string unitsAdjective
            {
                get;
                protected set;
            }

            public CreatureRareness minRareness
            {
                get;
                protected set;
            }

            public CreatureRareness maxRareness
            {
                get;
                protected set;
            }

            /// <summary>
            /// Number of owned units within the band required before an empty slot can be filled; 0
            /// disables the check.
            /// </summary>
            public int unitsToUnlock
            {
                get;
                protected set;
            }

            protected abstract void UpdateRarenessText();

            /// <summary>
            /// Rerolls this slot: checks the unlock threshold, clears it, then picks a random
            /// creature from the rolled rareness downward; if no rareness in the band has a
            /// candidate the slot stays empty.
            /// </summary>
            public void Refresh()
            {
                // The threshold is only checked for an empty slot, so a slot that already holds a
                // creature always rerolls.
                if (!creature && unitsToUnlock > 0)
                {
                    int countUnit = 0;
                    var allUnits = Player.current.unitsAvailable;
                    for (int i = 0; i < allUnits.Count; i++)
                    {
                        var currUnit = allUnits[i];
                        var cm = CreatureMetadata.Find(currUnit.name);
                        if (cm.rareness >= minRareness && cm.rareness <= maxRareness)
                        {
                            ++countUnit;
                            // Counting stops at the threshold, since more units do not change the
                            // outcome.
                            if (countUnit == unitsToUnlock)
                                break;
                        }
                    }
                    if (countUnit < unitsToUnlock)
                    {
                        creature = null;
                        amount = 0;
                        startAmount = 0;
                        return;
                    }
                }

                creature = null;
                amount = 0;
                startAmount = 0;

                // The list is sorted by rareness, which the binary searches below rely on.
                var cms = GetAvailableCreatures();
                // Starts at the rolled rareness and steps down to minRareness, so a rare roll with
                // no candidates falls back to a lower tier within the band.
                for (int to = (int)GetRandomRareness(), from = (int)minRareness; to >= from; --to)
                {
                    // A negative result means no creature has exactly this rareness.
                    int firstInRange = cms.BinarySearchFirst(to, new BinarySearchComparer<CreatureMetadata, int>((c, v) => (int)c.rareness - v));
                    if (firstInRange < 0)
                        continue;
                    int firstOutRange = cms.BinarySearchFirst(to + 1, new BinarySearchComparer<CreatureMetadata, int>((c, v) => (int)c.rareness - v));
                    // A negative result is the complement of the insertion point, i.e. the index
                    // just past the creatures of rareness "to".
                    if (firstOutRange < 0)
                        firstOutRange = ~firstOutRange;
                    if (firstOutRange <= firstInRange)
                        continue;
                    // Picks a random index inside the run of creatures that share rareness "to".
                    var index = Player.current.GetRandomValue(0, firstInRange, firstOutRange);
                    var fisrtCm = cms[index];
                    creature = fisrtCm;
                    startAmount = StartAmount();
                    amount = startAmount;
                    return;
                }
            }

            /// <summary>
            /// Sets the slot to a named creature with a fresh starting amount; a null or empty name
            /// empties the slot.
            /// </summary>
            public void Init(string unit)
            {
                if (string.IsNullOrEmpty(unit))
                {
                    creature = null;
                    amount = 0;
                    startAmount = 0;
                    return;
                }
                var c = CreatureMetadata.Find(unit);
                creature = c;
                startAmount = StartAmount();
                amount = startAmount;
            }

            protected override string GetId()
            {
                return id;
            }

            /// <summary>
            /// Default filter: unlocked for the player's level, available to the player, not
            /// banned, of a known faction, and inside the rareness band.
            /// </summary>
            protected virtual List<CreatureMetadata> GetAvailableCreatures()
            {
                return CreatureMetadata.FindFilterSortUnlocked(c =>
                    c.minLevel <= Player.current.level &&
                    Player.current.GetAvaliableUnit(c.name) != null &&
                    c.className != bannedUnitName &&
                    c.faction != CreatureFaction.Unknown &&
                    c.rareness >= minRareness &&
                    c.rareness <= maxRareness,
                    (a, b) => a.rareness - b.rareness);
            }

            /// <summary>
            /// The adjective is reloaded from Localization before formatting and wrapped in a
            /// rich-text color tag when the band has a color.
            /// </summary>
            public override string GetLockedText()
            {
                var color = GetColor();
                UpdateRarenessText();
                return string.Format(Localization.GetMessage("UnitRefill.OpenMoreSquad"), color.HasValue? $"<color=#{color.Value.ToHex()}>{unitsAdjective}</color>" : unitsAdjective);
            }

            public override Color? GetColor()
            {
                return CommonUI.current.GetRarenessColor(minRareness);
            }

            /// <summary>
            /// An empty slot writes no keys, which ReadJson reads back as an empty slot.
            /// </summary>
            public void WriteJson(JObject data)
            {
                if (creature)
                {
                    data["creature"] = creature.name;
                    data["amount"] = amount;
                    data["startAmount"] = startAmount;
                }
            }

            public void ReadJson(JObject data)
            {
                if (data == null)
                {
                    creature = null;
                    amount = 0;
                    startAmount = 0;
                    return;
                }
                var us = data.String("creature");
                creature = CreatureMetadata.Find(us);
                // Saved amounts are clamped to 0 or more, and startAmount is raised to at least
                // amount.
                amount = creature ? Mathf.Max(0, data.Int("amount")) : 0;
                startAmount = creature ? Mathf.Max(amount, data.Int("startAmount")) : 0;

                return;
            }

            /// <summary>
            /// Empties a slot whose creature has an Unknown faction; returns true only when it did
            /// so.
            /// </summary>
            public bool FixedRefillUnit()
            {
                if (creature && creature.faction == CreatureFaction.Unknown)
                {
                    creature = null;
                    amount = 0;
                    startAmount = 0;
                    return true;
                }
                return false;

            }
            #endregion
            #endregion     
            #region private
           /// <summary>
           /// Uniform roll across the band; the upper argument is maxRareness + 1 so that
           /// maxRareness itself can come up.
           /// </summary>
           protected virtual CreatureRareness GetRandomRareness()
            {
                var players = Player.current;
                return (CreatureRareness)players.GetRandomValue(0, (int)minRareness, (int)maxRareness + 1);
            }
            #endregion 
        }

        /// <summary>
        /// Cached seconds until _updateOnUtc, counted down by Step and resynced from the clock when
        /// it reaches 0.
        /// </summary>
        private float _timeLeft;
        private DateTime _updateOnUtc;
        public readonly RalteNex.Event<UnitRefill> onRefresh = new RalteNex.Event<UnitRefill>();
        private Slot[] _slots;

        /// <summary>
        /// Set by Step once the scheduled time has passed; nothing in this class clears it.
        /// </summary>
        public bool needRefresh { get; set; }

        public ReadOnlyCollection<UnitRefillSlot> slots { get; private set; }

        /// <summary>
        /// Uses the cached countdown while positive; otherwise recomputes it from the clock and
        /// reports it clamped to 0.
        /// </summary>
        public int secondsToRefresh
        {
            get
            {
                if (_timeLeft > 0)
                    return Mathf.RoundToInt(_timeLeft);
                _timeLeft = (float)(_updateOnUtc - DateTime.UtcNow).TotalSeconds;
                return Mathf.Max(0, Mathf.RoundToInt(Mathf.Max(0f, _timeLeft)));
            }
        }

        public UnitRefill()
        {
            // Slot order matters: UpdateSlots bans the creatures of indices 0, 2 and 4 for the
            // slots that follow them.
            _slots = new Slot[] { new BasicSlot(), new CommonSlot(), new RareSlot(3, "rare"), new RareSlot(6, "rare1"), new EliteSlotOnly(3, "elite"), new EliteSlotOnly(8, "elite1") };
            slots = new ReadOnlyCollection<UnitRefillSlot>(_slots);
            costForUpdate = FirstPrice;
            needRefresh = false;
            _previousCost = ZeroPrice;
            // Example: at 14:00 UTC on day D, the first refresh is scheduled for 00:05 UTC on day
            // D+1.
            _updateOnUtc = DateTime.UtcNow.AddDays(1).Date + RefreshTime;
        }

        /// <summary>
        /// Slots are stored under their ids, so ReadJson matches them by id rather than position.
        /// </summary>
        public void WriteJson(JObject data)
        {
            data["updateOn"] = _updateOnUtc;
            JObject obj = new JObject(_slots.Length);
            for (int i = 0; i < _slots.Length; i++)
            {
                var s = new JObject(2);
                _slots[i].WriteJson(s);
                obj[_slots[i].id] = s;
            }
            data["slots"] = obj;
            data["costUpdate"] = costForUpdate;
            data["previousCost"] = _previousCost;
        }

        public void ReadJson(JObject data)
        {
            // A missing or unreadable date falls back to the next default daily schedule.
            _updateOnUtc = data != null ? data.DateTimeUtc("updateOn") : DateTime.MinValue;
            if (_updateOnUtc == DateTime.MinValue)
                _updateOnUtc = DateTime.UtcNow.AddDays(1).Date + RefreshTime;
            // No saved data: default prices and all slots empty.
            if (data == null)
            {
                costForUpdate = FirstPrice;
                _previousCost = ZeroPrice;
                for (int i = 0; i < _slots.Length; i++)
                {
                    _slots[i].Init(string.Empty);
                }
                return;
            }
            JObject u = data.Object("slots");
            for (int i = 0; i < _slots.Length; i++)
            {
                _slots[i].ReadJson(u.Object(_slots[i].id));
            }
            costForUpdate = data.Int("costUpdate", FirstPrice);
            _previousCost = data.Int("previousCost", ZeroPrice);
        }

        /// <summary>
        /// Lists filled slots with 1-based positions and class names, plus the previous refresh
        /// price as a negative diamond amount.
        /// </summary>
        public JObject GetSlots()
        {
            JArray slots = new JArray(_slots.Length);
            for (int i = 0; i < _slots.Length; i++)
            {
                if (_slots[i].creature == null)
                    continue;
                slots.Add(new JObject(2)
                {
                    {"num", i + 1},
                    {"id", _slots[i].creature.className}
                });
            }
            return new JObject(2)
            {
                {"slots", slots},
                {"diamonds", -_previousCost}
            };
        }
        /// <summary>
        /// refreshTime forces a resync with the clock even while the cached countdown is still
        /// positive.
        /// </summary>
        public void Step(float dt, bool refreshTime)
        {
            _timeLeft -= dt;
            if (_timeLeft <= 0 || refreshTime)
            {
                _timeLeft = (float)(_updateOnUtc - DateTime.UtcNow).TotalSeconds;
                if (_timeLeft <= 0)
                {
                    needRefresh = true;
                }
            }
        }
        /// <summary>
        /// Advances the price pair before refreshing, then starts TryRefresh on the player's host
        /// behaviour.
        /// </summary>
        public void PaidRefresh()
        {
            int priceThis = costForUpdate;
            costForUpdate += _previousCost;
            _previousCost = priceThis;

            // Example: with 1.5 hours left, below the 2-hour minimum, the schedule jumps to the
            // following day and prices go back to 50/30.
            TimeSpan delta = _updateOnUtc - DateTime.UtcNow;
            if (delta < MinTimeToUpdate)
            {
                _updateOnUtc = DateTime.UtcNow.AddDays(1).Date + RefreshTime;
                costForUpdate = FirstPrice;
                _previousCost = ZeroPrice;
            }
            Player.current.hostBehaviour.StartCoroutine(TryRefresh(true));
        }

        /// <summary>
        /// Local reroll used when the server request fails: retries up to 30 times until enough
        /// slots differ, then saves, logs and notifies.
        /// </summary>
        private void OfflineRefresh()
        {
            var oldUnits = GetCurrentSlots();
            for (int iRefresh = 0; iRefresh < MaxCountPaidUpdate; iRefresh++)
            {
                if (UpdateSlots(oldUnits))
                    break;
            }
            Player.current.Save();
            Player.current.LogAction("shop.refill.refresh", new JObject() { { "updateOnUtc", _updateOnUtc } });
            onRefresh.Fire(this);
        }

        /// <summary>
        /// Coroutine: a free refresh only runs once the countdown reaches 0; a paid one always
        /// runs.
        /// </summary>
        public IEnumerator TryRefresh(bool paidRefresh)
        {
            if (!paidRefresh && secondsToRefresh > 0)
                yield break;
            var nowUtc = DateTime.UtcNow;
            _timeLeft = (float)(_updateOnUtc - nowUtc).TotalSeconds;
            // A passed schedule starts a new day: prices reset and the next refresh is scheduled.
            if (_timeLeft < 0)
            {
                costForUpdate = FirstPrice;
                _previousCost = ZeroPrice;
                _updateOnUtc = DateTime.UtcNow.AddDays(1).Date + RefreshTime;
                _timeLeft = (float)(_updateOnUtc - nowUtc).TotalSeconds;
            }

            var loader = LoadingPopup.Create(Localization.GetMessage("Common.Loading"));

            // A free refresh reserves the operation with a diamond cost of 0.
            var cost = new GameCost(GameCurrency.Diamonds, paidRefresh ? costForUpdate : 0);
            var operation = new UnitRefillOperation(ExchangeOperation.GetTimestamp(), cost, paidRefresh);
            using (var r = Remote.current.ReserveExchangeOperation(operation.ToJson()))
            {
                // Polls once per frame until the remote request finishes.
                while (r.status == RemoteRequestStatus.Working)
                {
                    yield return null;
                }

                // Any failed request falls back to the local reroll, and the coroutine ends
                // without adding an exchange operation.
                if (r.status != RemoteRequestStatus.Success)
                {
                    OfflineRefresh();
                    loader.Close();
                    yield break;
                }
                // The server may return its own version of the operation, which then replaces the
                // local one.
                var receivedOperationJson = (r.result as JObject).Object("exchangeOperation");
                if (receivedOperationJson != null)
                {
                    operation = new UnitRefillOperation(receivedOperationJson);
                }
                Player.current.AddExchangeOperation(operation);
                // Waits for the save to complete before closing the loader and firing onRefresh;
                // this path does not call UpdateSlots itself.
                var save = SaveManager.current.Save(Player.current);
                while (!save.IsCompleted)
                {
                    yield return null;
                }
                loader.Close();
                onRefresh.Fire(this);
            }
        }

        /// <summary>
        /// Fills slots in order from the given class names; the array must not have more entries
        /// than there are slots.
        /// </summary>
        public void InitializeBy(string[] units)
        {
            for (int i = 0; i < units.Length; i++)
            {
                _slots[i].Init(units[i]);
            }
        }

        /// <summary>
        /// Schedules the refresh for the given date plus the five-minute offset and resyncs the
        /// countdown.
        /// </summary>
        public void SetExtraDate(DateTime date)
        {
            _updateOnUtc = date + RefreshTime;
            _timeLeft = (float)(_updateOnUtc - DateTime.UtcNow).TotalSeconds;
        }

        /// <summary>
        /// Snapshot of slot creature class names, with null for empty slots, used to measure how
        /// much a reroll changed.
        /// </summary>
        public string[] GetCurrentSlots()
        {
            string[] oldUnits = new string[_slots.Length];
            for (int i = 0; i < _slots.Length; i++)
            {
                oldUnits[i] = _slots[i].creature ? _slots[i].creature.className : null;
            }
            return oldUnits;
        }

        /// <summary>
        /// Rerolls all slots in order and returns true when at least three slots that were filled
        /// before now hold a different creature.
        /// </summary>
        private bool UpdateSlots(string[] currSlots)
        {
            string bannedUnit = string.Empty;
            for (int i = 0; i < _slots.Length; i++)
            {
                // The banned name carries forward: if slot 2 stays empty, slot 3 still bans slot
                // 0's creature.
                _slots[i].bannedUnitName = bannedUnit;
                _slots[i].Refresh();
                if (_slots[i].creature != null)
                {
                    if (i == 0 || i == 2 || i == 4)
                        bannedUnit = _slots[i].creature.className;
                }
            }
            // Slots that were empty before or are empty now do not count as different.
            int countDiff = 0;
            for (int i = 0; i < _slots.Length; i++)
            {
                if (_slots[i].creature != null && !string.IsNullOrEmpty(currSlots[i]) &&_slots[i].creature.className != currSlots[i])
                {
                    countDiff++;
                }
            }
            if (countDiff >= MinCountDifferentUnit)
                return true;
            return false;
        }
    }
}
