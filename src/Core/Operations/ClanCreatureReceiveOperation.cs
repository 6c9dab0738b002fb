/*
 * Grants a player creatures that a clan sends through the server. Apply and Rollback change
 * nothing and only write log entries; the units are added only when Consume runs. Operations are
 * identified solely by the server id. ToJson and FromJson round-trip the id, creature name and
 * amount, and the creature is looked up again by name when restored.
 */
using UnityEngine;
using LitJson;

namespace BravelandOnline.Core {
    public class ClanCreatureReceiveOperation : ExchangeOperation {
        public const int TypeId = 13;

        /// <summary>
        /// The server id; it identifies the operation and is also written as "timestamp" in the log
        /// entries.
        /// </summary>
        private long _id;
        private CreatureMetadata _creature;
        private int _amount;

        public ClanCreatureReceiveOperation(long id, CreatureMetadata creature, int amount) {
            _id = id;
            _creature = creature;
            _amount = amount;
        }

        public ClanCreatureReceiveOperation(JObject json) {
            FromJson(json);
        }

        #region ExchangeOperation overrides
        public override int type {
            get {
                return TypeId;
            }
        }
        public override bool Apply() {
            JObject log = new JObject();
            log["timestamp"] = _id;
            log["creature"] = _creature.name;
            Player.current.LogAction("operations.clanCreatureReceiveApply", log);
            return true;
        }

        public override bool Consume(JObject json) {
            // Units are added only here, on confirmation, so Rollback has no game state to
            // reverse.
            Player.current.AddUnits(_creature, _amount);
            JObject log = new JObject();
            log["timestamp"] = _id;
            log["creature"] = _creature.name;
            log["amount"] = _amount;
            Player.current.LogAction("operations.clanCreatureReceiveConsume", log);
            return true;
        }

        public override void Rollback() {
            JObject log = new JObject();
            log["timestamp"] = _id;
            log["creature"] = _creature.name;
            Player.current.LogAction("operations.clanCreatureReceiveRollBack", log);
        }

        public override JObject ToJson() {
            var json = new JObject();
            json.Add("serverId", _id);
            json.Add("type", type);
            json.Add("creature", _creature.name);
            json.Add("amount", _amount);
            return json;
        }


        public override void FromJson(JObject json) {
            _id = json.Long("serverId");
            _amount = json.Int("amount");
            // The creature is resolved by name through CreatureMetadata.Find, so the stored name
            // must match a known creature.
            _creature = CreatureMetadata.Find(json.String("creature"));
        }

        public override bool IdentifiedByJson(JObject json) {
            if(json == null) return false;
            return type == json.Int("type") && _id == json.Long("serverId");
        }

        public override bool Equals(object obj) {
            if(obj == null) return false;
            ClanCreatureReceiveOperation op = obj as ClanCreatureReceiveOperation;
            if(op == null) return false;
            return _id == op._id;
        }

        #endregion

        /// <summary>
        /// Typed overload with the same rule as the object version: two operations are equal when
        /// their server ids match.
        /// </summary>
        public bool Equals(ClanCreatureReceiveOperation op) {
            if(op == null) return false;
            return _id == op._id;
        }

        /// <summary>
        /// Hashes only the id, matching both Equals overloads.
        /// </summary>
        public override int GetHashCode() {
            return _id.GetHashCode();
        }
    }
}
