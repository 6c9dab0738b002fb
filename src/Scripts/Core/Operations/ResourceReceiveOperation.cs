/*
 * Records the receipt of an item resource as an exchange operation: Apply adds the resource to the
 * player and Rollback removes it again. Each writes a log entry listing the single resource as an
 * id and amount pair. The one id field is saved as "serverId" in JSON and logged as "timestamp",
 * and it alone identifies the operation in IdentifiedByJson, Equals and GetHashCode.
 */
using System;
using LitJson;
using UnityEngine;
using BravelandOnline;
using RalteNex;

namespace BravelandOnline.Core
{
    public class ResourceReceiveOperation : ExchangeOperation
    {
        public const int TypeId = 2;
        /// <summary>
        /// Serves as both identity and log timestamp, and is stored under "serverId".
        /// </summary>
        private long _id;
        private ItemResource _resource;

        public ResourceReceiveOperation(long id, ItemResource resource)
        {
            this._id = id;
            this._resource = resource;
        }

        public ResourceReceiveOperation(JObject json) => this.FromJson(json);

        public override int type => 2;

        public ItemResource GetResourceItem() => this._resource;

        /// <summary>
        /// Returns true once AddItemResource has been called; this operation has no path that
        /// refuses.
        /// </summary>
        public override bool Apply()
        {
            GlobalSingleton<Player>.current.AddItemResource(this._resource);
            JObject jobject = new JObject();
            jobject.Add("timestamp", (JValue) this._id);
            // The array is added to the log first and filled afterwards through the cast
            // reference, giving "itemResources": [{"id": ..., "amount": ...}].
            JValue jvalue = new JArray();
            jobject.Add("itemResources", jvalue);
            JArray jarray = (JArray) jvalue;
            JObject jobject1 = new JObject(2);
            jobject1.Add("id", (JValue) this._resource.id);
            jobject1.Add("amount", (JValue) this._resource.amount);
            jarray.Add((JValue) jobject1);
            GlobalSingleton<Player>.current.LogAction("operations.receiveApply", jobject);
            return true;
        }

        public override void Rollback()
        {
            // The rollback log is written whatever SpendItemResource returns.
            GlobalSingleton<Player>.current.SpendItemResource(this._resource);
            JObject jobject1 = new JObject();
            jobject1.Add("timestamp", (JValue) this._id);
            JValue jvalue = new JArray();
            jobject1.Add("itemResources", jvalue);
            JArray jarray = (JArray) jvalue;
            JObject jobject2 = new JObject(2);
            jobject2.Add("id", (JValue) this._resource.id);
            jobject2.Add("amount", (JValue) this._resource.amount);
            jarray.Add((JValue) jobject2);
            GlobalSingleton<Player>.current.LogAction("operations.receiveRollBack", jobject1);
        }

        /// <summary>
        /// Saves the id as "serverId" along with the resource id and amount. FromJson reads the
        /// same keys and turns a missing amount into 0.
        /// </summary>
        public override JObject ToJson()
        {
            JObject jobject = new JObject();
            jobject.Add("serverId", (JValue) this._id);
            jobject.Add("type", (JValue) this.type);
            jobject.Add("resourceId", (JValue) this._resource.id);
            jobject.Add("resourceAmount", (JValue) this._resource.amount);
            return jobject;
        }

        public override void FromJson(JObject json)
        {
            this._id = json.Long("serverId");
            string id = json.String("resourceId");
            int amount = json.Int("resourceAmount", 0);
            this._resource = new ItemResource(id, amount);
        }

        /// <summary>
        /// Matches on type and serverId, the same id that Equals and GetHashCode compare.
        /// </summary>
        public override bool IdentifiedByJson(JObject json)
        {
            if (json == null)
                return false;
            return this.type == json.Int("type") && this._id == json.Long("serverId");
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            ResourceReceiveOperation receiveOperation = obj as ResourceReceiveOperation;
            return receiveOperation != null && this._id == receiveOperation._id;
        }

        public bool Equals(ResourceReceiveOperation op) => op != null && this._id == op._id;

        public override int GetHashCode() => this._id.GetHashCode();
    }
}
