/*
 * Holds the locally cached copy of a player's account data and writes it to and from JSON.
 * FromJson and ToJson save and restore the full cache. StatusFromJson and StatusToJson handle only
 * the server-sent "status" block, which FromJson and ToJson nest under one key. StatusFromJson
 * applies only the keys present in its input, so the server can send partial updates. A change of
 * user id or registration type is reported to every RegisterProvider. The update flag separates a
 * full load from an incremental merge. It decides whether server variables are replaced or merged
 * and whether TrackRegister is called.
 */
using System.Collections.Generic;
using System;

using UnityEngine;

using RemoteToken = System.String;

using LitJson;
using RalteNex;

namespace BravelandOnline.Core {
    // Player cache
    public class PlayerCache {
        /// <summary>
        /// The offers, events and clans sub-caches and vars are created once here and then only
        /// cleared or refilled, never replaced. creatureDiamondsStore starts as an empty object,
        /// but StatusReset sets it to null.
        /// </summary>
        public PlayerCache(Player player) {
            this.player = player;
            this.offers = new OffersCache();
            this.events = new EventsCache();
            this.clans = new ClansCache();
            this.creatureDiamondsStore = new JObject();
            this.vars = new PlayerCacheVars();
            this.offers.Initialize(player);
        }

        /// <summary>
        /// Owning player, fixed at construction and passed to offers.Initialize.
        /// </summary>
        public Player player { get; private set; }

        // Passport storage
        public RemoteToken remoteToken { get; set; }
        public string remoteEmail { get; set; }
        public string encryptedPassword { get; set; }

        // Same keys as player
        public string name { get; private set; }
        public string userId { get; private set; }
        public int registerType { get; private set; }
        /// <summary>
        /// DateTime.MinValue means unset. StatusToJson omits the key in that case, and
        /// StatusFromJson ignores a MinValue it reads.
        /// </summary>
        public DateTime registerTimeUtc { get; set; }
        public DateTime newGameTimeUtc { get; set; }
        public bool isRegistered { get; set; }
        public int rating { get; private set; }

        // IAP prices
        public OffersCache offers { get; private set; }

        // Events
        public EventsCache events { get; private set; }

        // Clans info
        public ClansCache clans { get; private set; }
        /// <summary>
        /// Stays null after StatusReset until a "creatureDiamondsStore" key arrives. StatusToJson
        /// writes it only when it is non-null.
        /// </summary>
        public JObject creatureDiamondsStore { get; private set; }

        // Custom server variables
        public PlayerCacheVars vars { get; private set; }

        // Chests
        public int goldChestFree { get; private set; }

        // Shop
        public bool buyingGoldDirectly { get; private set; }
        public int buyingGoldDirectlyBase { get; private set; }
        public int buyingGoldDirectlyStep { get; private set; }
        public int goldLevelUpBase { get; private set; }
        public int goldLevelUpStep { get; private set; }

        // Tracking
        public bool trackingReported { get; set; }
        public TrackingValue trackingStore { get; set; }
        public TrackingValue trackingSource { get; set; }
        public TrackingValue trackingFriend { get; set; }
        public TrackingValue trackingExtra { get; set; }
        public TrackingValue trackingUrl { get; set; }
        public TrackingValue trackingChannel { get; set; }
        public TrackingValue trackingRawReferrer { get; set; }
        public string trackingInstallationId { get; set; }

        // Payments
        public int purchases { get; private set; }
        public int purchasedDiamonds { get; private set; }
        public int paymentMin { get; private set; }
        public int paymentMax { get; private set; }
        public int paymentTotal { get; private set; }
        public int recentPayment { get; private set; }
        public int recentPaymentTotal { get; private set; }

        /// <summary>
        /// Clears the whole cache: passport fields, all status data through StatusReset, and
        /// tracking values.
        /// </summary>
        public void Reset() {
            this.remoteToken = null;
            this.remoteEmail = null;
            this.encryptedPassword = null;
            this.StatusReset();
            this.trackingReported = false;
            this.trackingStore = (JValue)null;
            this.trackingSource = (JValue)null;
            this.trackingFriend = (JValue)null;
            this.trackingExtra = (JValue)null;
            this.trackingUrl = (JValue)null;
            this.trackingChannel = (JValue)null;
            this.trackingRawReferrer = (JValue)null;
            this.trackingInstallationId = null;
        }

        /// <summary>
        /// Loads a cache saved by ToJson. A null argument leaves every field as it was. Status is
        /// read with update false, so server variables are replaced and no TrackRegister call is
        /// made. Provider notification still runs if the user id or registration type differs from
        /// the current value.
        /// </summary>
        public void FromJson(JObject json) {
            if (json == null) return;

            // RT
            this.remoteToken = json.String("remoteToken");
            this.remoteEmail = json.String("remoteEmail");
            this.encryptedPassword = json.String("encryptedPassword");
            this.StatusFromJson(json.Object("status"), false);

            // RT Tracking
            JObject jsonTracking = json.Object("tracking");
            this.trackingReported = jsonTracking.Bool("reported");
            this.trackingStore = (TrackingValue)jsonTracking.Value("store");
            this.trackingSource = (TrackingValue)jsonTracking.Value("source");
            this.trackingFriend = (TrackingValue)jsonTracking.Value("friend");
            this.trackingExtra = (TrackingValue)jsonTracking.Value("extra");
            this.trackingUrl = (TrackingValue)jsonTracking.Value("url");
            this.trackingChannel = (TrackingValue)jsonTracking.Value("channel");
            this.trackingInstallationId = jsonTracking.String("installationId");
            this.trackingRawReferrer = (TrackingValue)jsonTracking.Value("rawReferrer");
        }

        /// <summary>
        /// Mirrors FromJson key for key, so its output can be passed back to FromJson.
        /// </summary>
        public JObject ToJson() {
            // RT
            JObject json = new JObject(5);
            json["remoteToken"] = this.remoteToken;
            json["remoteEmail"] = this.remoteEmail;
            json["encryptedPassword"] = this.encryptedPassword;
            json["status"] = this.StatusToJson();

            JObject jsonTracking = new JObject(9);
            jsonTracking.Add("reported", this.trackingReported);
            jsonTracking.Add("store", this.trackingStore);
            jsonTracking.Add("source", this.trackingSource);
            jsonTracking.Add("friend", this.trackingFriend);
            jsonTracking.Add("extra", this.trackingExtra);
            jsonTracking.Add("url", this.trackingUrl);
            jsonTracking.Add("channel", this.trackingChannel);
            jsonTracking.Add("installationId", this.trackingInstallationId);
            jsonTracking.Add("rawReferrer", this.trackingRawReferrer);
            json["tracking"] = jsonTracking;

            return json;
        }

        /// <summary>
        /// Resets every status value to its default and clears the offers, events and clans
        /// sub-caches. Passport and tracking fields are left untouched. Setting vars.raw to null
        /// means PlayerCacheVars getters then read from a null object.
        /// </summary>
        public void StatusReset() {
            this.userId = null;
            this.registerType = 0;
            this.name = null;
            this.rating = 0;
            this.registerTimeUtc = DateTime.MinValue;
            this.newGameTimeUtc = DateTime.MinValue;
            this.isRegistered = false;
            this.goldChestFree = 0;
            this.buyingGoldDirectly = false;
            this.buyingGoldDirectlyBase = 0;
            this.buyingGoldDirectlyStep = 0;
            this.goldLevelUpBase = 0;
            this.goldLevelUpStep = 0;
            this.offers.Reset();
            this.events.Reset();
            this.clans.Reset();
            this.creatureDiamondsStore = null;
            this.vars.raw = null;
            this.purchases = 0;
            this.purchasedDiamonds = 0;
            this.paymentMin = 0;
            this.paymentMax = 0;
            this.paymentTotal = 0;
            this.recentPayment = 0;
            this.recentPaymentTotal = 0;
        }

        /// <summary>
        /// Merges a status block into the cache. Any key that is missing leaves its field
        /// unchanged. Only userId and registration set the changed flag. Name, rating and the other
        /// fields update silently. A null json returns before any field, variable or provider is
        /// touched.
        /// </summary>
        public void StatusFromJson(JObject json, bool update) {
            if (json == null) return;

            bool changed = false;

            JValue jValue;
            if (json.TryGetValue("userId", out jValue)) {
                string userId = jValue.String();
                // Empty strings become null, so an empty id and a missing id compare equal and do
                // not count as a change.
                if (string.IsNullOrEmpty(userId)) userId = null;
                if (this.userId != userId) {
                    this.userId = userId;
                    changed = true;
                }
            }

            // The old type is saved before the update because providers receive both values. If
            // "registration" is absent, the old and new values are the same.
            int userRegisterType = this.registerType;
            int userRegisterTypeNew = this.registerType;

            if (json.TryGetValue("registration", out jValue)) {
                userRegisterTypeNew = jValue.Int();
                if (this.registerType != userRegisterTypeNew) {
                    this.registerType = userRegisterTypeNew;
                    changed = true;
                }
            }

            if (json.TryGetValue("name", out jValue)) {
                this.name = jValue.String();
                if (string.IsNullOrEmpty(this.name)) this.name = null;
            }
            if (json.TryGetValue("isRegistered", out jValue)) {
                this.isRegistered = jValue.Bool();
            }
            if (json.TryGetValue("goldChestFree", out jValue)) {
                this.goldChestFree = jValue.Int();
            }

            if (json.TryGetValue("buyingGoldDirectly", out jValue)) {
                this.buyingGoldDirectly = jValue.Bool();
            }
            if (json.TryGetValue("buyingGoldDirectlyBase", out jValue)) {
                this.buyingGoldDirectlyBase = jValue.Int();
            }
            if (json.TryGetValue("buyingGoldDirectlyStep", out jValue)) {
                this.buyingGoldDirectlyStep = jValue.Int();
            }
            if (json.TryGetValue("goldLevelUpBase", out jValue)) {
                this.goldLevelUpBase = jValue.Int();
            }
            if (json.TryGetValue("goldLevelUpStep", out jValue)) {
                this.goldLevelUpStep = jValue.Int();
            }

            if (json.TryGetValue("rating", out jValue)) {
                this.rating = jValue.Int();
            }
            if (json.TryGetValue("purchases", out jValue)) {
                this.purchases = jValue.Int();
            }
            if (json.TryGetValue("purchasedDiamonds", out jValue)) {
                this.purchasedDiamonds = jValue.Int();
            }
            if (json.TryGetValue("paymentMin", out jValue)) {
                this.paymentMin = jValue.Int();
            }
            if (json.TryGetValue("paymentMax", out jValue)) {
                this.paymentMax = jValue.Int();
            }
            if (json.TryGetValue("paymentTotal", out jValue)) {
                this.paymentTotal = jValue.Int();
            }
            if (json.TryGetValue("recentPayment", out jValue)) {
                this.recentPayment = jValue.Int();
            }
            if (json.TryGetValue("recentPaymentTotal", out jValue)) {
                this.recentPaymentTotal = jValue.Int();
            }
            if (json.TryGetValue("registrationTime", out jValue)) {
                DateTime dateTime = jValue.DateTimeUtc();
                // A MinValue timestamp from the server keeps the time already stored instead of
                // wiping it.
                if (dateTime != DateTime.MinValue) this.registerTimeUtc = dateTime;
            }
            if (json.TryGetValue("newGameTime", out jValue)) {
                DateTime dateTime = jValue.DateTimeUtc();
                if (dateTime != DateTime.MinValue) this.newGameTimeUtc = dateTime;
            }
            if (json.TryGetValue("offers", out jValue)) {
                // Sub-caches receive the same update flag, so each one can tell a full load from a
                // merge.
                this.offers.ReadJson(jValue.Object(), update);
            }
            if (json.TryGetValue("events", out jValue)) {
                this.events.ReadJson(jValue.Object(), update);
            }
            if (json.TryGetValue("clans", out jValue)) {
                this.clans.ReadJson(jValue.Object(), update);
            }
            if (json.TryGetValue("creatureDiamondsStore", out jValue)) {
                this.creatureDiamondsStore = jValue.Object();
            }

            // Server type
            if (json.TryGetValue("developerServerKeys", out jValue)) {
                if (jValue != null && jValue.ValueType == JValueType.String) {
                    GameServerConfig.SetServerKeys(jValue.String());
                }
            }
            if (json.TryGetValue("developerEnabled", out jValue)) {
                if (jValue != null && jValue.ValueType == JValueType.Boolean) {
                    // Enabling only sets the stored flag. Disabling also clears the configured
                    // server and its keys. Because this runs after the developerServerKeys step, a
                    // block with keys and developerEnabled false ends with the keys cleared.
                    if (jValue.Bool()) {
                        PlayerPrefs.SetInt("Developer.Enabled", 1);
                        PlayerPrefs.Save();
                    } else {
                        if (PlayerPrefs.HasKey("Developer.Enabled")) {
                            PlayerPrefs.DeleteKey("Developer.Enabled");
                            PlayerPrefs.Save();
                        }

                        GameConfig.SetServer(null);
                        GameServerConfig.SetServerKeys(null);
                    }
                }
            }

            // Server variables
            if (!update) this.vars.raw = null;
            if (json.TryGetValue("vars", out jValue) &&
                jValue != null && jValue.ValueType == JValueType.Object) {
                // A full load, or a merge with nothing stored yet, keeps the incoming object
                // itself. Otherwise each incoming key overwrites or adds to the stored object, and
                // keys the server did not send are kept.
                if (!update || this.vars.raw == null) this.vars.raw = (JObject)jValue;
                else {
                    foreach (KeyValuePair<string, JValue> item in (JObject)jValue) {
                        this.vars.raw[item.Key] = item.Value;
                    }
                }
            }

            // Notify on register change
            if (changed) {
                for (int i = 0; i < RegisterProvider.allProviders.Count; ++i) {
                    RegisterProvider.allProviders[i].RegistrationUpdated(userRegisterType, userRegisterTypeNew, this);
                }

                if (update) {
                    GlobalSingleton<PlatformExtrasManager>.current.TrackRegister();
                }
            }
        }

        /// <summary>
        /// Builds the status block that StatusFromJson reads. The capacity is 5 plus one for each
        /// optional field that will be written. Zero counters and unset times are left out. Since
        /// StatusFromJson leaves fields for absent keys unchanged, they come back as zero only when
        /// the target cache was reset beforehand.
        /// </summary>
        public JObject StatusToJson() {
            int count = 5;

            if (this.purchases != 0) ++count;
            if (this.purchasedDiamonds != 0) ++count;
            if (this.paymentMin != 0) ++count;
            if (this.paymentMax != 0) ++count;
            if (this.paymentTotal != 0) ++count;
            if (this.recentPayment != 0) ++count;
            if (this.recentPaymentTotal != 0) ++count;
            if (this.newGameTimeUtc != DateTime.MinValue) ++count;
            if (this.registerTimeUtc != DateTime.MinValue) ++count;

            JObject j = new JObject(count);
            j.Add("userId", this.userId);
            j.Add("registration", this.registerType);
            j.Add("name", this.name);

            j.Add("rating", this.rating);
            if (this.purchases != 0) j["purchases"] = this.purchases;
            if (this.purchasedDiamonds != 0) j["purchasedDiamonds"] = this.purchasedDiamonds;
            if (this.paymentMin != 0) j["paymentMin"] = this.paymentMin;
            if (this.recentPayment != 0) j["recentPayment"] = this.recentPayment;
            if (this.recentPaymentTotal != 0) j["recentPaymentTotal"] = this.recentPaymentTotal;
            if (this.paymentMax != 0) j["paymentMax"] = this.paymentMax;
            if (this.paymentTotal != 0) j["paymentTotal"] = this.paymentTotal;
            if (this.newGameTimeUtc != DateTime.MinValue) j["newGameTime"] = this.newGameTimeUtc;
            if (this.registerTimeUtc != DateTime.MinValue) j["registrationTime"] = this.registerTimeUtc;
            j["isRegistered"] = this.isRegistered;
            j["goldChestFree"] = this.goldChestFree;
            j["buyingGoldDirectly"] = this.buyingGoldDirectly;
            j["buyingGoldDirectlyBase"] = this.buyingGoldDirectlyBase;
            j["buyingGoldDirectlyStep"] = this.buyingGoldDirectlyStep;
            j["goldLevelUpBase"] = this.goldLevelUpBase;
            j["goldLevelUpStep"] = this.goldLevelUpStep;

            j["offers"] = this.offers.ToJson();
            j["events"] = this.events.ToJson();
            j["clans"] = this.clans.ToJson();
            // Written even when raw is null, so a saved null stays null on reload.
            j["vars"] = this.vars.raw;

            if (this.creatureDiamondsStore != null) {
                j["creatureDiamondsStore"] = this.creatureDiamondsStore;
            }

            return j;
        }
    }
}
