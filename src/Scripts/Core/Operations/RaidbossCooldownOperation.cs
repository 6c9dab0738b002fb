/*
 * Records a diamond-paid raid boss cooldown purchase as an exchange operation that can be applied,
 * rolled back, saved to JSON and matched against JSON. Apply takes the diamonds and snapshots the
 * player's diamond totals; Rollback refunds the diamonds. ToJson and FromJson round-trip the same
 * fields, including that snapshot, and identity rests on the timestamp alone.
 */
using System;
using LitJson;
using UnityEngine;
using BravelandOnline;
using RalteNex;

namespace BravelandOnline.Core
{
    public class RaidbossCooldownOperation : ExchangeOperation
    {
        public const int TypeId = 11;
        private long _timestamp;
        private long _serverId;
        private int _cooldown;
        private int _cost;
        private bool _isCreate;
        private JObject _resourceBalance;

        public RaidbossCooldownOperation(JObject json) => FromJson(json);

        public RaidbossCooldownOperation(long timestamp, int cooldown, int cost, bool isCreate)
        {
            this._timestamp = timestamp;
            this._cooldown = cooldown;
            // Operations built here carry serverId 1; only FromJson sets another value.
            this._serverId = 1L;
            this._cost = cost;
            this._isCreate = isCreate;
        }

        public override int type => RaidbossCooldownOperation.TypeId;

        /// <summary>
        /// Returns false with nothing logged when SpendDiamonds refuses. Otherwise it reads the
        /// diamond totals after the spend, keeps them for ToJson, and logs the cost as a negative
        /// diamond change.
        /// </summary>
        public override bool Apply()
        {
            if (!GlobalSingleton<Player>.current.SpendDiamonds(this._cost, "RaidbossCooldown", "Apply"))
                return false;
            long diamondsSpent, diamondsEarned;
            GlobalSingleton<Player>.current.TotalDiamondsSpendings(out diamondsSpent, out diamondsEarned);
            this._resourceBalance = new JObject(2);
            this._resourceBalance["diamondsSpent"] = (JValue) diamondsSpent;
            this._resourceBalance["diamondsEarned"] = (JValue) diamondsEarned;
            JObject jobject = new JObject();
            jobject.Add("timestamp", (JValue) this._timestamp);
            jobject.Add("cooldown", (JValue) this._cooldown);
            jobject.Add("serverId", (JValue) this._serverId);
            jobject.Add("isCreate", (JValue) this._isCreate);
            jobject.Add("diamonds", (JValue) (-this._cost));
            jobject.Add("balance", (JValue) this._resourceBalance);
            GlobalSingleton<Player>.current.LogAction("operations.raidbossCooldownApply", jobject);
            return true;
        }

        /// <summary>
        /// Refunds the cost unconditionally and logs it as a positive diamond change, without a
        /// balance snapshot.
        /// </summary>
        public override void Rollback()
        {
            GlobalSingleton<Player>.current.AddDiamonds(this._cost, "RaidbossCooldown", "Rollback");
            JObject jobject = new JObject();
            jobject.Add("timestamp", (JValue) this._timestamp);
            jobject.Add("cooldown", (JValue) this._cooldown);
            jobject.Add("serverId", (JValue) this._serverId);
            jobject.Add("isCreate", (JValue) this._isCreate);
            jobject.Add("diamonds", (JValue) this._cost);
            GlobalSingleton<Player>.current.LogAction("operations.raidbossCooldownRollBack", jobject);
        }

        /// <summary>
        /// The balance written here is whatever Apply or FromJson stored; the constructor leaves it
        /// null.
        /// </summary>
        public override JObject ToJson()
        {
            JObject jobject = new JObject();
            jobject.Add("type", (JValue) this.type);
            jobject.Add("timestamp", (JValue) this._timestamp);
            jobject.Add("cooldown", (JValue) this._cooldown);
            jobject.Add("serverId", (JValue) this._serverId);
            jobject.Add("isCreate", (JValue) this._isCreate);
            jobject.Add("cost", (JValue) this._cost);
            jobject.Add("balance", (JValue) this._resourceBalance);
            return jobject;
        }

        /// <summary>
        /// Reads back exactly the keys ToJson writes, so a saved operation restores its cost, flags
        /// and balance snapshot.
        /// </summary>
        public override void FromJson(JObject json)
        {
            this._timestamp = json.Long("timestamp");
            this._cooldown = json.Int("cooldown");
            this._serverId = json.Long("serverId");
            this._isCreate = json.Bool("isCreate");
            this._cost = json.Int("cost");
            this._resourceBalance = json.Object("balance");
        }

        /// <summary>
        /// Matches on type and timestamp only; serverId is not compared, unlike in the send and
        /// refill operations.
        /// </summary>
        public override bool IdentifiedByJson(JObject json)
        {
            if (json == null)
                return false;
            return this.type == json.Int("type") && this._timestamp == json.Long("timestamp");
        }

        /// <summary>
        /// Equality and GetHashCode both use only the timestamp, so two operations with the same
        /// timestamp count as the same one in hashed collections.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            RaidbossCooldownOperation cooldownOperation = obj as RaidbossCooldownOperation;
            return cooldownOperation != null && this._timestamp == cooldownOperation._timestamp;
        }

        public bool Equals(RaidbossCooldownOperation op)
        {
            return op != null && this._timestamp == op._timestamp;
        }

        public override int GetHashCode() => this._timestamp.GetHashCode();
    }
}
