/*
 * Models clan chest events and turns a clan chest into rewards. Create maps an event type string
 * and clan data to a concrete ChestClanEventBase subclass, seeded with the clan's current or
 * previous value and the current player's prevEventGoldValue; unrecognised types get
 * ChestClanEventNone. ReadChest parses and checks the slot weight, slot index, unit amount and
 * chest threshold tables from JSON. The static ConsumeChest uses those tables to roll gold and
 * creature rewards locally, apply them, log them and save the player. GenerateRemoteChestResult is
 * a coroutine that instead reserves a clan chest exchange operation on the server, waits for the
 * player save and reports success through a flag.
 */
using System;
using BravelandOnline;
using LitJson;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using RalteNex;

#region Chest Clan

namespace BravelandOnline.Core
{
    /// <summary>
    /// Subclasses supply the chest type, popup and icon behaviour, the consume coroutine and the
    /// highest chest threshold; the base holds the event id, the active window and the type string
    /// read from JSON.
    /// </summary>
    public abstract class ChestClanEventBase
    {
        public abstract ChestClanType chestType { get; }
        public int id { get; protected set; }
        public DateTime activeFrom { get; private set; }
        public DateTime activeTo { get; private set; }
        public string type { get; private set; }

        /// <summary>
        /// Picks the subclass for an event type; prev selects the clan's previous stars or event
        /// value instead of the current ones.
        /// </summary>
        public static ChestClanEventBase Create(string type, ClansPopupClan.Clan clan, bool prev)
        {
            var chestType = ChestClanType.None;
             
            // Enum.Parse throws on an unknown or null name; the empty catch leaves chestType at
            // None, so the default case builds a ChestClanEventNone.
            try
            {
                chestType = (ChestClanType)Enum.Parse(typeof(ChestClanType), type);
            }
            catch(Exception)
            {
              
            }

            // Gold bonus from the first participant whose id matches the current player's user id;
            // it stays 0 when participant is null or the player is not listed.
            int prevEventGoldValue = 0;
            if(clan.participant != null)
            {
                for(int i = 0; i < clan.participant.Count; i++)
                {
                    if(clan.participant[i].id == GlobalSingleton<BravelandOnline.Core.Player>.current.userId)
                    {
                        prevEventGoldValue = clan.participant[i].prevEventGoldValue;
                        break;
                    }
                }
            }

            switch (chestType)
            {
                case ChestClanType.Stars:
                    return new ChestClanEventStars(prev ? clan.prevStars : clan.stars, prevEventGoldValue);
                case ChestClanType.OnlineWin:
                    return new ChestClanEventOnlineWin(prev ? clan.prevEventValue : clan.eventValue, prevEventGoldValue);
                case ChestClanType.StarsOnlineWin:
                    // Per-player event value found the same way, but this loop keeps scanning, so
                    // the last matching participant supplies it.
                    int eventValue = 0;
                    if(clan.participant != null)
                    {
                        for(int i = 0; i < clan.participant.Count; i++)
                        {
                            if(clan.participant[i].id == GlobalSingleton<BravelandOnline.Core.Player>.current.userId)
                            {
                                eventValue = clan.participant[i].eventValue;
                            }
                        }
                    }
                    return new ChestClanEventStarsOnlineWin(prev ? clan.prevStars : clan.stars, eventValue, prevEventGoldValue);
                case ChestClanType.StarsOnlineKills:
                    int eventValue2 = 0;
                    if(clan.participant != null)
                    {
                        for(int i = 0; i < clan.participant.Count; i++)
                        {
                            if(clan.participant[i].id == GlobalSingleton<BravelandOnline.Core.Player>.current.userId)
                            {
                                eventValue2 = clan.participant[i].eventValue;
                            }
                        }
                    }
                    return new ChestClanEventStarsOnlineKills(prev ? clan.prevStars : clan.stars, eventValue2, prevEventGoldValue);
                case ChestClanType.OnlineKills:
                    return new ChestClanEventOnlineKills(prev ? clan.prevEventValue : clan.eventValue, prevEventGoldValue);
                default:
                    return new ChestClanEventNone(0);
            }
        }

        /// <summary>
        /// A null object sets id -1 with an open-ended active window and returns false, and id -1
        /// keeps availableChest false; missing keys inside a present object fall back to the same
        /// values.
        /// </summary>
        public virtual bool ReadJson(JObject obj)
        {
            if (obj == null)
            {
                this.id = -1;
                this.activeFrom = DateTime.MinValue;
                this.activeTo = DateTime.MaxValue;
                this.type = string.Empty;
                return false;
            }
            this.id = obj.Int("id", -1);
            this.activeFrom = obj.DateTime("activeFrom", DateTime.MinValue);
            this.activeTo = obj.DateTime("activeTo", DateTime.MaxValue);
            this.type = obj.String("type");
            return true;
        }
  
        public abstract bool AvailableApplyButton { get; }

        public abstract IEnumerator ConsumeChest(ValueRef<bool> flag);

        public abstract void ConfigurePopup(ClansPopupClan popup);

        public abstract void SetIconEvent(PPSprite sprite);

        public abstract int maxChestTableValue { get; }
        /// <summary>
        /// Fills the localized description with the subclass's highest chest table value.
        /// </summary>
        public string GetHelpText(ClansPopupClan.Clan clan)
        {
            return string.Format(RalteNex.Localization.GetMessage("ChestClanEventBase.Description"), maxChestTableValue);
        }

        public abstract string GetParticipantsValue(ClansPopupClan.Participant participant);

        public abstract void HelpButtonTap(ClansPopupClan.Clan clan);

        /// <summary>
        /// The id -1 left by a missing object or key, and 0 too, count as no chest.
        /// </summary>
        public virtual bool availableChest { get { return id > 0; } }

        

        /// <summary>
        /// Fills the four tables from a chest config object and returns false at the first shape
        /// error, by which point earlier ref arguments may already be replaced. weightSlots must
        /// hold non-empty rows of equal length, numSlots non-empty rows, and amountUnit must match
        /// numSlots row for row in both count and length.
        /// </summary>
        public static bool ReadChest(
            JObject data,
            ref int[,] weightSlot,
            ref int[][] numSlot,
            ref int[][] amountUnit,
            ref int[] chestTable)
        {
            var weightSlotsJson = data.Array("weightSlots");
            if (weightSlotsJson == null || weightSlotsJson.Count == 0)
            {
                return false;
            }

            // This first pass only checks the shape; rows of 4, 4 and 3 weights fail on the third
            // row before any array is allocated.
            int countSlot = weightSlotsJson.Count;
            int weightsCount = -1;
            for (int i = 0; i < countSlot; i++)
            {
                var arr = weightSlotsJson[i].Array();
                if (arr == null || arr.Count == 0 || (weightsCount != -1 && weightsCount != arr.Count))
                {
                    return false;
                }
                if (weightsCount == -1)
                {
                    weightsCount = arr.Count;
                }
            }

            // Rows are the slot kinds that numSlots refers to, and columns are weights indexed by
            // creature rareness.
            weightSlot = new int[countSlot, weightsCount];
            for (int i = 0; i < countSlot; i++)
            {
                var arr = weightSlotsJson[i].Array();
                for (int k = 0; k < weightsCount; k++)
                {
                    weightSlot[i, k] = arr[k].Int();
                }
            }

            var numSlotPerSlot = data.Array("numSlots");
            if (numSlotPerSlot == null || numSlotPerSlot.Count == 0)
            {
                return false;
            }
            numSlot = new int[numSlotPerSlot.Count][];
            for (int i = 0; i < numSlotPerSlot.Count; i++)
            {
                var arr = numSlotPerSlot[i].Array();
                if (arr == null || arr.Count == 0)
                {
                    return false;
                }
                numSlot[i] = new int[arr.Count];
                for (int k = 0; k < arr.Count; k++)
                {
                    numSlot[i][k] = arr[k].Int();
                }
            }

            var amountUnitPerSlot = data.Array("amountUnit");
            // One amountUnit row per numSlots row, so both can be indexed by the same chest
            // number.
            if (amountUnitPerSlot == null || amountUnitPerSlot.Count != numSlot.Length)
            {
                return false;
            }
            amountUnit = new int[amountUnitPerSlot.Count][];
            for (int i = 0; i < amountUnitPerSlot.Count; i++)
            {
                var arr = amountUnitPerSlot[i].Array();
                if (arr == null || arr.Count != numSlot[i].Length)
                {
                    return false;
                }
                amountUnit[i] = new int[arr.Count];
                for (int k = 0; k < arr.Count; k++)
                {
                    amountUnit[i][k] = arr[k].Int();
                }
            }

            var chestTableJson = data.Array("chestTable");
            chestTable = new int[chestTableJson.Count];
            for (int i = 0; i < chestTableJson.Count; i++)
            {
                chestTable[i] = chestTableJson[i].Int();
            }
            return true;
        }

        /// <summary>
        /// Rolls the rewards for chest number num. Slot 0 always gives gold and each later slot
        /// draws at most one creature; all results are then applied, logged with the chest number
        /// and saved. Returns null when num is negative.
        /// </summary>
        public static List<ChestResult> ConsumeChest(
            int num,
            string type,
            int[,] weightSlot,
            int[][] numSlot,
            int[][] amountUnit,
            int[] chestTable,
            int prevEventGoldValue)
        {
            // A negative number means no chest was earned, so only an empty log entry is written
            // and saved.
            if (num < 0)
            {
                var json = new JObject(2);
                json.Add("id", "clan");
                json.Add("type", type);
                json.Add("empty", true);
                GlobalSingleton<BravelandOnline.Core.Player>.current.LogAction("chest", json);
                GlobalSingleton<BravelandOnline.Core.Player>.current.Save(false);
                return null;
            }

            // Slots past the shorter of the two rows are ignored.
            int maxResult = Mathf.Min(numSlot[num].Length, amountUnit[num].Length);
            var result = new List<ChestResult>(maxResult);
            var banned = new List<string>(maxResult);
 
            for (int i = 0; i < maxResult; i++)
            {
                // Row of weightSlot used for this slot's rareness draw; the gold slot does not use
                // it.
                int posSlot = numSlot[num][i];
                if (i == 0)
                {
                    // Gold grows with the chest number; num 2 with prevEventGoldValue 100 gives 3
                    // * 500 + 100 = 1600.
                    int minGold = (num + 1) * 500 + prevEventGoldValue;
                    result.Add(new ChestResultGold(minGold));
                }
                else
                {
                    // Candidates pass the player level, owned faction, positive slot weight for
                    // their rareness and not-yet-given class tests. They are sorted by ascending
                    // rareness, so each rareness forms one contiguous run for the binary searches
                    // below.
                    var items = CreatureMetadata.FindFilterSortUnlocked(
                        (CreatureMetadata c) =>
                        c.minLevel <= GlobalSingleton<BravelandOnline.Core.Player>.current.level &&
                        GlobalSingleton<BravelandOnline.Core.Player>.current.GetFaction(c.faction) != null &&
                        weightSlot[posSlot, ((int)c.rareness)] > 0 &&
                        !banned.Contains(c.className),
                        (CreatureMetadata a, CreatureMetadata b) => (int)a.rareness - (int)b.rareness);
         
                    // The draw reads columns 0 to 3 only, so each weightSlot row needs at least
                    // four weights.
                    var rand1 = GlobalSingleton<BravelandOnline.Core.Player>.current.GetRandomValue(
                        4,
                        0,
                        weightSlot[posSlot, 0] + weightSlot[posSlot, 1] + weightSlot[posSlot, 2] + weightSlot[posSlot, 3]);
                    int val;
                    // Walks the cumulative weights: with weights 50, 30, 15 and 5, a roll of 60
                    // fails the first test, becomes 10 and lands on rareness 1.
                    if (rand1 < weightSlot[posSlot, 0])
                    {
                        val = 0;
                    }
                    else if ((rand1 -= weightSlot[posSlot, 0]) < weightSlot[posSlot, 1])
                    {
                        val = 1;
                    }
                    else if ((rand1 -= weightSlot[posSlot, 1]) < weightSlot[posSlot, 2])
                    {
                        val = 2;
                    }
                    else
                    {
                        val = 3;
                    }
                     
                    // When no candidate has the drawn rareness, falls back to the next lower
                    // rareness down to 0; if none of these has candidates, the slot adds no
                    // result.
                    for (; val >= 0; val--)
                    {
                        // A negative result means no candidate has this rareness.
                        int from = Utilities.BinarySearchFirst<CreatureMetadata, int>(items, val, (CreatureMetadata c, int v) => (int)(c.rareness) - v);
                        if (from < 0)
                        {
                            continue;
                        }
                        int to = Utilities.BinarySearchFirst<CreatureMetadata, int>(items, val + 1, (CreatureMetadata c, int v) => (int)(c.rareness) - v);
                        // With no candidate of the next rareness, the bitwise complement turns the
                        // negative result into its insertion point, which is where the current run
                        // ends; -6 becomes 5.
                        if (to < 0)
                        {
                            to = ~to;
                        }
                        if (to <= from)
                        {
                            continue;
                        }
                        // Random position inside the run of the chosen rareness.
                        int index = GlobalSingleton<BravelandOnline.Core.Player>.current.GetRandomValue(
                            4,
                            from,
                            to);
                        var unit = items[index];
                        // Banned classes fail the candidate filter in later slots, so one chest
                        // never gives the same creature class twice.
                        banned.Add(unit.className);
              
                        result.Add(new ChestResultUnitClan(unit, amountUnit[num][i]));
                        break;
                    }
                }
            }
            // Results are applied in roll order, gold first, only after every slot has been
            // rolled.
            for (int i = 0; i < result.Count; i++)
            {
                result[i].Apply();
            }

            var log = new JObject(2);
            log.Add("id", "clan");
            log.Add("type", type);
            log.Add("num", num);
            Chest.FillLog(log, result);

            GlobalSingleton<BravelandOnline.Core.Player>.current.LogAction("chest", log);
            GlobalSingleton<BravelandOnline.Core.Player>.current.Save(false);
            return result;
        }

        /// <summary>
        /// Coroutine that resolves the chest through the server. The flag is false while it runs
        /// and becomes true once the operation is stored and the save has finished. If the
        /// reservation fails it stays false, after an alert and after the loader closes.
        /// </summary>
        public static IEnumerator GenerateRemoteChestResult(ValueRef<bool> flag, int numChest, ChestClanType type, int id)
        {
            // A negative chest number marks chest id as collected, logs an empty chest, saves and
            // reports success at once without a server request.
            if (numChest < 0)
            {
                var log = new JObject(2);
                log.Add("id", "clan");
                log.Add("type", type.ToString());
                log.Add("empty", true);

                GlobalSingleton<BravelandOnline.Core.Player>.current.chestClan.CollectChest(id);
                GlobalSingleton<BravelandOnline.Core.Player>.current.LogAction("chest", log);
                GlobalSingleton<BravelandOnline.Core.Player>.current.Save(false);
                flag.Value = true;
                yield break;
            }
            flag.Value = false;

            var loader = LoadingPopup.Create(RalteNex.Localization.GetMessage("Common.Loading"), 0f, 1f);

            var cost = new GameCost(GameCurrency.Gold, 0);
            // Built with a zero gold cost; the server's copy replaces it when the response carries
            // an exchangeOperation.
            var operation = new ClanChestOperation(ExchangeOperation.GetTimestamp(), ChestType.Clan, cost, id, null);

            using (var request = GlobalSingleton<Remote>.current.ReserveExchangeOperation(operation.ToJson()))
            {
                // Polls once per frame until the request leaves the Working state.
                while (request.status == RemoteRequestStatus.Working)
                {
                    yield return null;
                }
                if (request.status != RemoteRequestStatus.Success)
                {
                    // Offline errors get a connection message; any other failure gets a generic
                    // operation error.
                    if (request.error.CheckOffline())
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
                var receivedOperationJson = request.result.Object("exchangeOperation");
                if (receivedOperationJson != null)
                {
                    operation = new ClanChestOperation(receivedOperationJson);
                }
            }

            // Recorded on the player before the save starts, so the save includes it.
            GlobalSingleton<BravelandOnline.Core.Player>.current.AddExchangeOperation(operation);

  
            ISaveManagerSaveResult save = GlobalSingleton<SaveManager>.current.Save(GlobalSingleton<BravelandOnline.Core.Player>.current, false);
            
            // Waits frame by frame for the save to finish before reporting success.
            while (!save.IsCompleted)
            {
                yield return null;
            }

            flag.Value = true;

            loader.Close();
        }
    }

    /// <summary>
    /// Fallback event for unrecognised types and None: no apply button, an empty icon animation, no
    /// help action and a chest threshold of 0.
    /// </summary>
    [System.Serializable]
    public class ChestClanEventNone : ChestClanEventBase
    {
        private const string defaultIcon = "chest";

        public ChestClanEventNone(int value)
        {

        }

        public override ChestClanType chestType
        {
            get { return ChestClanType.None; }
        }

        public override bool AvailableApplyButton
        {
            get { return false; }
        }

        /// <summary>
        /// Yields one frame and leaves the flag untouched.
        /// </summary>
        public override IEnumerator ConsumeChest(ValueRef<bool> flag)
        {
            yield return null;
        }

        public override void ConfigurePopup(ClansPopupClan popup)
        {
            
        }

        public override void SetIconEvent(PPSprite sprite)
        {
            sprite.Play(string.Empty);
        }

        public override int maxChestTableValue { get { return 0; } }

        public override string GetParticipantsValue(ClansPopupClan.Participant participant)
        {
            return string.Empty;
        }


        public override void HelpButtonTap(ClansPopupClan.Clan clan)
        {
            
        }
    }
}
#endregion
