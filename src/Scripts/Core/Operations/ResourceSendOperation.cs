/*
 * Records handing over an item resource in return for gold: Apply takes the resource and then pays
 * the reward, Rollback reverses both, and each writes a log entry. The operation is identified by
 * its timestamp and serverId pair, which IdentifiedByJson, Equals and GetHashCode all use. ToJson
 * and FromJson round-trip that pair along with the resource and the reward.
 */
using System;
using LitJson;
using UnityEngine;
using BravelandOnline;
using RalteNex;

namespace BravelandOnline.Core
{
    public class ResourceSendOperation : ExchangeOperation
    {
        public const int TypeId = 1;
        private ItemResource _resource;
        /// <summary>
        /// Gold paid by Apply and taken back by Rollback; saved as "goldReward".
        /// </summary>
        public int _goldReward;
        private long _timeStamp;
        private long _serverId;

        public ResourceSendOperation(long timestamp, long serverId, ItemResource resource, int goldReward)
        {
            this._resource = resource;
            this._goldReward = goldReward;
            this._timeStamp = timestamp;
            this._serverId = serverId;
        }

        public ResourceSendOperation(JObject json) => this.FromJson(json);

        public override int type => 1;

        /// <summary>
        /// Gold is paid only after SpendItemResource succeeds, so a player without the resource
        /// gets false, with no gold and no log. Example: a reward of 50 logs "gold": 50 next to the
        /// single resource entry.
        /// </summary>
        public override bool Apply()
        {
            if (!GlobalSingleton<Player>.current.SpendItemResource(this._resource))
                return false;
            GlobalSingleton<Player>.current.AddGold(this._goldReward);
            JObject jobject = new JObject();
            jobject.Add("gold", (JValue) this._goldReward);
            jobject.Add("timestamp", (JValue) this._timeStamp);
            jobject.Add("serverId", (JValue) this._serverId);
            JValue jvalue = new JArray();
            jobject.Add("itemResources", jvalue);
            JArray jarray = (JArray) jvalue;
            JObject jobject1 = new JObject(2);
            jobject1.Add("id", (JValue) this._resource.id);
            jobject1.Add("amount", (JValue) this._resource.amount);
            jarray.Add((JValue) jobject1);
            GlobalSingleton<Player>.current.LogAction("operations.sendApply", jobject);
            return true;
        }

        public override void Rollback()
        {
            // If the gold cannot be taken back, the item is still returned and the log leaves out
            // the "gold" key. When it can be taken back, gold is logged as the negative reward,
            // for example -50.
            bool flag = GlobalSingleton<Player>.current.SpendGold(this._goldReward);
            GlobalSingleton<Player>.current.AddItemResource(this._resource);
            JObject jobject1 = new JObject();
            if (flag)
                jobject1.Add("gold", (JValue) (-this._goldReward));
            jobject1.Add("timestamp", (JValue) this._timeStamp);
            jobject1.Add("serverId", (JValue) this._serverId);
            JValue jvalue = new JArray();
            jobject1.Add("itemResources", jvalue);
            JArray jarray = (JArray) jvalue;
            JObject jobject2 = new JObject(2);
            jobject2.Add("id", (JValue) this._resource.id);
            jobject2.Add("amount", (JValue) this._resource.amount);
            jarray.Add((JValue) jobject2);
            GlobalSingleton<Player>.current.LogAction("operations.sendRollBack", jobject1);
        }

        public override JObject ToJson()
        {
            JObject jobject = new JObject();
            jobject.Add("timestamp", (JValue) this._timeStamp);
            jobject.Add("type", (JValue) this.type);
            jobject.Add("resourceId", (JValue) this._resource.id);
            jobject.Add("resourceAmount", (JValue) this._resource.amount);
            jobject.Add("goldReward", (JValue) this._goldReward);
            jobject.Add("serverId", (JValue) this._serverId);
            return jobject;
        }

        /// <summary>
        /// A missing serverId reads as -1, and a missing reward or amount as 0, so JSON without
        /// those keys still loads.
        /// </summary>
        public override void FromJson(JObject json)
        {
            this._timeStamp = json.Long("timestamp");
            this._goldReward = json.Int("goldReward", 0);
            string id = json.String("resourceId");
            int amount = json.Int("resourceAmount", 0);
            this._resource = new ItemResource(id, amount);
            this._serverId = json.Long("serverId", -1L);
        }

        public override bool IdentifiedByJson(JObject json)
        {
            if (json == null)
                return false;
            // Besides the type, both timestamp and serverId must match, unlike the receive
            // operation, which checks only its id.
            return this.type == json.Int("type") && this._timeStamp == json.Long("timestamp") && this._serverId == json.Long("serverId");
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            ResourceSendOperation resourceSendOperation = obj as ResourceSendOperation;
            return resourceSendOperation != null && this._serverId == resourceSendOperation._serverId && this._timeStamp == resourceSendOperation._timeStamp;
        }

        public bool Equals(ResourceSendOperation op)
        {
            return op != null && this._serverId == op._serverId && this._timeStamp == op._timeStamp;
        }

        /// <summary>
        /// XOR of the two field hashes. Equal operations get equal hashes because Equals compares
        /// the same two fields.
        /// </summary>
        public override int GetHashCode() => this._serverId.GetHashCode() ^ this._timeStamp.GetHashCode();
    }
}
