/*
 * Pays for refreshing the unit refill offer and later applies the server's answer to the player's
 * unitRefill state. Apply spends a GameCost and, for a paid refresh, snapshots the diamond totals.
 * Rollback returns the cost, and Consume takes the server's response listing the new slots. ToJson
 * and FromJson round-trip the cost and flags, plus the balance only for paid refreshes; identity
 * is the timestamp and serverId pair.
 */
using System;
using LitJson;
using BravelandOnline;
using UnityEngine;
using RalteNex;

namespace BravelandOnline.Core
{
    public class UnitRefillOperation : ExchangeOperation
    {
        public const int TypeId = 9;
        private long _timeStamp;
        private long _serverId;
        /// <summary>
        /// When true, Apply records a diamond balance snapshot, which ToJson and FromJson carry
        /// under "balance". When false, the snapshot stays null.
        /// </summary>
        private bool _paidRefresh;
        private GameCost _cost;
        private JObject _resourceBalance;

        public UnitRefillOperation(JObject json) => FromJson(json);

        public UnitRefillOperation(long timestamp, GameCost cost, bool paidRefresh)
        {
            this._timeStamp = timestamp;
            // New operations start with serverId 0, the same value FromJson assumes when the key
            // is missing.
            this._serverId = 0L;
            this._cost = cost;
            this._paidRefresh = paidRefresh;
        }

        public override int type => UnitRefillOperation.TypeId;

        public override bool Apply()
        {
            // Returns false with nothing logged if the player cannot pay. The log holds the cost
            // twice: flattened by AddToLog and as a nested "cost" object.
            if (!GlobalSingleton<Player>.current.Spend(this._cost, "Refill", "UnitRefill"))
                return false;
            JObject jobject = new JObject();
            this._cost.AddToLog(jobject, false);
            jobject.Add("timestamp", (JValue) this._timeStamp);
            jobject.Add("serverId", (JValue) this._serverId);
            jobject.Add("paidRefresh", (JValue) this._paidRefresh);
            jobject.Add("cost", (JValue) this._cost.ToJson());
            if (this._paidRefresh)
            {
                long diamondsSpent, diamondsEarned;
                GlobalSingleton<Player>.current.TotalDiamondsSpendings(out diamondsSpent, out diamondsEarned);
                this._resourceBalance = new JObject(2);
                this._resourceBalance["diamondsSpent"] = (JValue) diamondsSpent;
                this._resourceBalance["diamondsEarned"] = (JValue) diamondsEarned;
                jobject.Add("balance", (JValue) this._resourceBalance);
            }
            GlobalSingleton<Player>.current.LogAction("operations.unitRefillApply", jobject);
            return true;
        }

        public override void Rollback()
        {
            GlobalSingleton<Player>.current.ReturnCost(this._cost);
            JObject jobject = new JObject();
            this._cost.AddToLog(jobject, false);
            jobject.Add("timestamp", (JValue) this._timeStamp);
            jobject.Add("serverId", (JValue) this._serverId);
            jobject.Add("paidRefresh", (JValue) this._paidRefresh);
            jobject.Add("cost", (JValue) this._cost.ToJson());
            GlobalSingleton<Player>.current.LogAction("operations.unitRefillRollback", jobject);
        }

        /// <summary>
        /// Expects "refill" as an array of slot strings and "repeat" as a flag. With repeat set,
        /// each current slot is looked up in the new list: if every one is present, the slots are
        /// kept and only the extra date changes; otherwise the slots are replaced. Example: current
        /// ["a","b"] against result ["b","a","c"] counts 2 of 2 and only sets the extra date, while
        /// current ["a","d"] counts 1 of 2 and reinitializes. An empty current list counts 0 of 0
        /// and also takes the extra-date path.
        /// </summary>
        public override bool Consume(JObject json)
        {
            JArray jarray = json.Array("refill");
            bool flag = json.Bool("repeat");
            string[] result = new string[jarray.Count];
            for (int index = 0; index < jarray.Count; ++index)
                result[index] = jarray[index].String();
            if (flag)
            {
                string[] currentSlots = GlobalSingleton<Player>.current.unitRefill.GetCurrentSlots();
                int num = 0;
                for (int index1 = 0; index1 < currentSlots.Length; ++index1)
                {
                    for (int index2 = 0; index2 < result.Length; ++index2)
                    {
                        if (currentSlots[index1] == result[index2])
                        {
                            ++num;
                            break;
                        }
                    }
                }
                if (num == currentSlots.Length)
                    GlobalSingleton<Player>.current.unitRefill.SetExtraDate(json.DateTimeUtc("extraDate"));
                else
                    GlobalSingleton<Player>.current.unitRefill.InitializeBy(result);
            }
            else
                GlobalSingleton<Player>.current.unitRefill.InitializeBy(result);
            JObject jobject = new JObject();
            jobject.Add("timestamp", (JValue) this._timeStamp);
            jobject.Add("serverId", (JValue) this._serverId);
            jobject.Add("paidRefresh", (JValue) this._paidRefresh);
            // The log keeps the server's raw array, and "repeat" and "extraDate" are added only
            // when repeat was set.
            jobject.Add("result", (JValue) jarray);
            if (flag)
            {
                jobject.Add("repeat", (JValue) flag);
                jobject.Add("extraDate", (JValue) json.DateTimeUtc("extraDate"));
            }
            GlobalSingleton<Player>.current.LogAction("operations.unitRefillConsume", jobject);
            return true;
        }

        public override JObject ToJson()
        {
            JObject jobject = new JObject();
            jobject.Add("timestamp", (JValue) this._timeStamp);
            jobject.Add("type", (JValue) this.type);
            jobject.Add("serverId", (JValue) this._serverId);
            jobject.Add("paidRefresh", (JValue) this._paidRefresh);
            jobject.Add("cost", (JValue) this._cost.ToJson());
            // Balance is written only for paid refreshes, which matches what FromJson reads back.
            if (this._paidRefresh)
                jobject.Add("balance", (JValue) this._resourceBalance);
            return jobject;
        }

        public override void FromJson(JObject json)
        {
            // The cost is read first through TryReadFromJson. A missing serverId becomes 0, and
            // the balance is read only when paidRefresh is true.
            GameCost.TryReadFromJson(json.Object("cost"), out this._cost);
            this._timeStamp = json.Long("timestamp");
            this._serverId = json.Long("serverId", 0L);
            this._paidRefresh = json.Bool("paidRefresh");
            this._resourceBalance = !this._paidRefresh ? (JObject) null : json.Object("balance");
        }

        public override bool IdentifiedByJson(JObject json)
        {
            if (json == null)
                return false;
            return this.type == json.Int("type") && this._timeStamp == json.Long("timestamp") && this._serverId == json.Long("serverId");
        }

        /// <summary>
        /// Equal when both serverId and timestamp match, which is consistent with the XOR hash
        /// below and with IdentifiedByJson apart from its type check.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            UnitRefillOperation unitRefillOperation = obj as UnitRefillOperation;
            return unitRefillOperation != null && this._serverId == unitRefillOperation._serverId && this._timeStamp == unitRefillOperation._timeStamp;
        }

        public override int GetHashCode() => this._serverId.GetHashCode() ^ this._timeStamp.GetHashCode();
    }
}
