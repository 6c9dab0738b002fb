/*
 * Manages a player's purchase offers: it keeps the active offer list, saves and loads it as JSON,
 * and picks new offers from the player's cached offer catalogue. RefreshOffers starts a coroutine
 * that filters each cached entry by status, version, priority, active window, embargo, "when"
 * conditions and store availability. Each entry that passes is described by the remote service,
 * built through a registered type factory, and activated either on its own or as part of a group
 * under a parent or complex offer. Step advances the active offers and retires the ones that
 * expired or that the cache reports as finished, then fires onOffersUpdated. Ended offers are
 * recorded in "recent" lists that DumpSave, DumpClear and DumpRecover hand off using a cookie.
 * Initialize must run first, since most methods use the stored player.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using LitJson;
using RalteNex;

namespace BravelandOnline.Core {
    public class Offers : IPlayerPlugin {
        public string id {
            get { return "offers"; }
        }
        /// <summary>
        /// Read-only view over _activeOffers, created once in the constructor, so it always
        /// reflects the live list.
        /// </summary>
        public ReadOnlyCollection<Offer> activeOffers { get; private set; }
        /// <summary>
        /// Time the active list last became empty through CheckEnded; RefreshOffersCoroutine
        /// measures embargo periods from it. MinValue means no offer has ended yet and is not
        /// written to JSON.
        /// </summary>
        public DateTime lastOfferEndedTimeUtc { get; private set; }
        /// <summary>
        /// Raised after loading, when the offer cache changes, or when Step sees an offer end;
        /// cleared when RefreshOffers is called.
        /// </summary>
        public bool shouldCheck { get; private set; }

        public readonly Event<Offers> onOffersUpdated = new Event<Offers>();

        /// <summary>
        /// Cached offer entries whose "v" is greater than this are skipped during refresh.
        /// </summary>
        private const int OffersVersion = 5;
        /// <summary>
        /// Types that start a group of their own in refresh; such an offer is activated only once
        /// at least one child has joined its group.
        /// </summary>
        private static readonly string[] ComplexOffersList = {
            "complexBundle"
        };
        /// <summary>
        /// Maps a "type" string from JSON or the cache to a factory for the matching Offer
        /// subclass; filled by the constructor.
        /// </summary>
        private readonly Dictionary<string, OfferBuilder> _offerTypes =
            new Dictionary<string, OfferBuilder>();
        private List<Offer> _activeOffers = new List<Offer>();
        private Player _player;
        /// <summary>
        /// True while RefreshOffersCoroutine runs, so that only one coroutine is started at a time.
        /// </summary>
        private bool _refreshInProcess = false;
        /// <summary>
        /// Set by every RefreshOffers call; the running coroutine loops while it is set, so a
        /// request made mid-refresh causes one more pass instead of a second coroutine.
        /// </summary>
        private bool _shouldRefresh = false;
        private bool _shouldReportUpdate = false;
        /// <summary>
        /// Each list holds (offer id, amount) pairs. The "Recently" lists collect ends since the
        /// last DumpSave, and the "Dump" lists hold what has been handed out but not yet confirmed
        /// through DumpClear.
        /// </summary>
        private List<KeyValuePair<int, int>> _offersRejectedRecently
            = new List<KeyValuePair<int, int>>();
        private List<KeyValuePair<int, int>> _offersAcceptedRecently
            = new List<KeyValuePair<int, int>>();
        private List<KeyValuePair<int, int>> _offersRejectedDump
            = new List<KeyValuePair<int, int>>();
        private List<KeyValuePair<int, int>> _offersAcceptedDump
            = new List<KeyValuePair<int, int>>();
        /// <summary>
        /// Cookie counter; every DumpSave and DumpRecover increments it, so only the newest cookie
        /// can clear the dump lists.
        /// </summary>
        private int _offersCounter = 0;

        public Offers() {
            // Registering a type string a second time would replace the earlier factory, because
            // RegisterType assigns by key.
            RegisterType<DiamondsOffer>("diamonds");
            RegisterType<BundleOffer>("bundle");
            RegisterType<CreatureOffer>("creature");
            RegisterType<CreatureChestOffer>("creatureChest");
            RegisterType<ComplexBundleOffer>("complexBundle");
            RegisterType<ComplexItemOffer>("complexItem");
            RegisterType<PresentBundleOffer>("presentBundle");

            // Must follow the list creation; _activeOffers is only cleared afterwards, never
            // reassigned, so the wrapper stays valid.
            activeOffers = _activeOffers.AsReadOnly();
        }

        private delegate Offer OfferBuilder(int id, string typeId, int priority, int parentId, string productId);
        private void RegisterType<T>(string type)
            where T : Offer, new() {
            // The factory needs only the public parameterless constructor of T, and all shared
            // fields are set through Construct.
            _offerTypes[type] = (id, typeId, priority, parentId, productId) => {
                var offer = new T();
                offer.Construct(id, typeId, priority, parentId, productId);
                return offer;
            };
        }

        /// <summary>
        /// The cache entry is passed by ref so list conditions can see the candidate's own id; the
        /// JValue is that condition's value from the "when" object.
        /// </summary>
        private delegate bool ConditionPredicate(ref OfferInfoCache offer, JValue value, Player player);
        private static readonly Dictionary<string, ConditionPredicate> s_offerConditions =
            new Dictionary<string, ConditionPredicate>()
        {
            {
                "registered", (ref OfferInfoCache o, JValue v, Player p) => {
                    // Compares "is registered" (registerType non-zero) with the boolean in the
                    // condition, so false here selects unregistered players.
                    return (p.cache.registerType != 0) == v.Bool();
                }
            },
            {
                "allowStartFrom", (ref OfferInfoCache o, JValue v, Player p) => {
                    // allowStartFrom is inclusive and allowStartTo is exclusive, so a from/to pair
                    // forms the half-open window [from, to).
                    return DateTime.UtcNow >= v.DateTimeUtc();
                }
            },
            {
                "allowStartTo", (ref OfferInfoCache o, JValue v, Player p) => {
                    return DateTime.UtcNow < v.DateTimeUtc();
                }
            },
            {
                "daysFrom", (ref OfferInfoCache o, JValue v, Player p) => {
                    // daysFrom and daysTo use fractional days since the new game started; an
                    // unknown start time (MinValue) fails both.
                    return p.cache.newGameTimeUtc != DateTime.MinValue
                        && (DateTime.UtcNow - p.cache.newGameTimeUtc).TotalDays >= v.Double();
                }
            },
            {
                "daysTo", (ref OfferInfoCache o, JValue v, Player p) => {
                    return p.cache.newGameTimeUtc != DateTime.MinValue
                        && (DateTime.UtcNow - p.cache.newGameTimeUtc).TotalDays < v.Double();
                }
            },
            {
                "daysCountFrom", (ref OfferInfoCache o, JValue v, Player p) => {
                    // The Count variants truncate to whole days. After 2.7 days daysCountTo 2
                    // passes (2 <= 2), but daysTo 2 fails (2.7 < 2 is false).
                    return p.cache.newGameTimeUtc != DateTime.MinValue
                        && (int)(DateTime.UtcNow - p.cache.newGameTimeUtc).TotalDays >= v.Int();
                }
            },
            {
                "daysCountTo", (ref OfferInfoCache o, JValue v, Player p) => {
                    return p.cache.newGameTimeUtc != DateTime.MinValue
                        && (int)(DateTime.UtcNow - p.cache.newGameTimeUtc).TotalDays <= v.Int();
                }
            },
            {
                "registeredDaysFrom", (ref OfferInfoCache o, JValue v, Player p) => {
                    // Unregistered players, or an unknown register time, fail every registeredDays
                    // condition.
                    return p.cache.registerType != 0
                        && p.cache.registerTimeUtc != DateTime.MinValue
                        && (DateTime.UtcNow - p.cache.registerTimeUtc).TotalDays >= v.Double();
                }
            },
            {
                "registeredDaysTo", (ref OfferInfoCache o, JValue v, Player p) => {
                    return p.cache.registerType != 0
                        && p.cache.registerTimeUtc != DateTime.MinValue
                        && (DateTime.UtcNow - p.cache.registerTimeUtc).TotalDays < v.Double();
                }
            },
            {
                "registeredDaysCountFrom", (ref OfferInfoCache o, JValue v, Player p) => {
                    // The truncated day count is compared with a double read from the value, so
                    // 3.0 and 3 behave the same here.
                    return p.cache.registerType != 0
                        && p.cache.registerTimeUtc != DateTime.MinValue
                        && (int)(DateTime.UtcNow - p.cache.registerTimeUtc).TotalDays >= v.Double();
                }
            },
            {
                "registeredDaysCountTo", (ref OfferInfoCache o, JValue v, Player p) => {
                    return p.cache.registerType != 0
                        && p.cache.registerTimeUtc != DateTime.MinValue
                        && (int)(DateTime.UtcNow - p.cache.registerTimeUtc).TotalDays <= v.Double();
                }
            },
            {
                "ratingFrom", (ref OfferInfoCache o, JValue v, Player p) => {
                    // The From/To pairs below are inclusive on both ends: ratingFrom 10 with
                    // ratingTo 20 accepts 10 through 20.
                    return p.cache.rating >= v.Int();
                }
            },
            {
                "ratingTo", (ref OfferInfoCache o, JValue v, Player p) => {
                    return p.cache.rating <= v.Int();
                }
            },
            {
                "levelFrom", (ref OfferInfoCache o, JValue v, Player p) => {
                    return p.level >= v.Int();
                }
            },
            {
                "levelTo", (ref OfferInfoCache o, JValue v, Player p) => {
                    return p.level <= v.Int();
                }
            },
            {
                "minPaymentFrom", (ref OfferInfoCache o, JValue v, Player p) => {
                    return p.cache.paymentMin >= v.Int();
                }
            },
            {
                "minPaymentTo", (ref OfferInfoCache o, JValue v, Player p) => {
                    return p.cache.paymentMin <= v.Int();
                }
            },
            {
                "maxPaymentFrom", (ref OfferInfoCache o, JValue v, Player p) => {
                    return p.cache.paymentMax >= v.Int();
                }
            },
            {
                "maxPaymentTo", (ref OfferInfoCache o, JValue v, Player p) => {
                    return p.cache.paymentMax <= v.Int();
                }
            },
            {
                "totalPaymentFrom", (ref OfferInfoCache o, JValue v, Player p) => {
                    return p.cache.paymentTotal >= v.Int();
                }
            },
            {
                "totalPaymentTo", (ref OfferInfoCache o, JValue v, Player p) => {
                    return p.cache.paymentTotal <= v.Int();
                }
            },
            {
                "diamondsPurchasedFrom", (ref OfferInfoCache o, JValue v, Player p) => {
                    return p.cache.purchasedDiamonds >= v.Int();
                }
            },
            {
                "diamondsPurchasedTo", (ref OfferInfoCache o, JValue v, Player p) => {
                    return p.cache.purchasedDiamonds <= v.Int();
                }
            },
            {
                "offerEnded", (ref OfferInfoCache o, JValue v, Player p) => {
                    // Passes only for a status numerically above Ended; Ended itself does not
                    // count. Active offers report Active through CheckOffer.
                    return (int)p.offers.CheckOffer(v.Int()) > (int)OfferStatus.Ended;
                }
            },
            {
                "offerAccepted", (ref OfferInfoCache o, JValue v, Player p) => {
                    return p.offers.CheckOffer(v.Int()) == OfferStatus.Accepted;
                }
            },
            {
                "offerRejected", (ref OfferInfoCache o, JValue v, Player p) => {
                    return p.offers.CheckOffer(v.Int()) == OfferStatus.Rejected;
                }
            },
            {
                "offersNotPresent", (ref OfferInfoCache o, JValue v, Player p) => {
                    // The plural conditions take an array of offer ids, and every listed id must
                    // satisfy the check; see OfferListCondition.
                    return OfferListCondition(ref o, v, p, (OfferStatus s) => s == OfferStatus.None);
                }
            },
            {
                "offersNotActive", (ref OfferInfoCache o, JValue v, Player p) => {
                    return OfferListCondition(ref o, v, p, (OfferStatus s) =>
                        s != OfferStatus.Active);
                }
            },
            {
                "offersEnded", (ref OfferInfoCache o, JValue v, Player p) => {
                    // Unlike "offerEnded", this plural form also accepts Ended itself (>=).
                    return OfferListCondition(ref o, v, p, (OfferStatus s) =>
                        (int)s >= (int)OfferStatus.Ended);
                }
            },
            {
                "offersAccepted", (ref OfferInfoCache o, JValue v, Player p) => {
                    return OfferListCondition(ref o, v, p, (OfferStatus s) =>
                        s == OfferStatus.Accepted);
                }
            },
            {
                "offersRejected", (ref OfferInfoCache o, JValue v, Player p) => {
                    return OfferListCondition(ref o, v, p, (OfferStatus s) =>
                        s == OfferStatus.Rejected);
                }
            },
            {
                "versionControl", (ref OfferInfoCache o, JValue v, Player p) => {
                    try {
                        // Parses the value as a System.Version; a malformed or non-string value
                        // throws, and the catch turns that into a failed condition.
                        var version = new Version(v.String());
                        return GameConfig.clientVersion >= version;
                    } catch(Exception) {
                        return false;
                    }
                }
            },
            {
                "recentPaymentFrom", (ref OfferInfoCache o, JValue v, Player p) => {
                    return p.cache.recentPayment >= v.Int();
                }
            },
            {
                "recentPaymentTo", (ref OfferInfoCache o, JValue v, Player p) => {
                    return p.cache.recentPayment <= v.Int();
                }
            },
            {
                "recentPaymentTotalFrom", (ref OfferInfoCache o, JValue v, Player p) => {
                    return p.cache.recentPaymentTotal >= v.Int();
                }
            },
            {
                "recentPaymentTotalTo", (ref OfferInfoCache o, JValue v, Player p) => {
                    return p.cache.recentPaymentTotal <= v.Int();
                }
            },
        };

        /// <summary>
        /// Applies checker to the status of each id in the array and fails on the first mismatch. A
        /// missing or empty array passes. Ids of 0 and the candidate's own id are skipped, so an
        /// offer can list itself, for example offersNotPresent [12, 40] on offer 12 checks only 40.
        /// </summary>
        private static bool OfferListCondition(
            ref OfferInfoCache o, JValue v, Player p, Func<OfferStatus, bool> checker) {
            JArray a = v.Array();
            if(a == null || a.Count == 0) {
                return true;
            }
            for(int i = 0; i < a.Count; ++i) {
                int id = a[i].Int();
                if(id == 0 || id == o.id) {
                    continue;
                }
                var status = p.offers.CheckOffer(id);
                if(!checker(status)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returning false for expired offers rejects them, so they are not written to the saved
        /// activeOffers array; the fields written here are the ones ReadJson reads back before the
        /// subclass reads its own.
        /// </summary>
        static LitJson.Converter<Offer, JValue> s_offerToJson =
            (Offer offer, out JValue value) => {
                if (offer.isExpired) {
                    value = null;
                    return false;
                }
                var obj = new JObject();
                obj["id"] = offer.id;
                obj["type"] = offer.typeId;
                obj["priority"] = offer.priority;
                obj["parentId"] = offer.parentId;
                obj["product"] = offer.product;
                offer.WriteJson(obj);
                value = obj;
                return true;
            };

        static LitJson.Converter<KeyValuePair<int, int>, JValue> s_rejectedToJson =
            (KeyValuePair<int, int> i, out JValue v) => {
                JObject obj = new JObject(2);
                obj.Add("id", i.Key);
                obj.Add("amount", i.Value);
                v = obj; return true;
            };

        static LitJson.Converter<KeyValuePair<int, int>, JValue> s_acceptedToJson =
            (KeyValuePair<int, int> i, out JValue v) => {
                JObject obj = new JObject(2);
                obj.Add("id", i.Key);
                obj.Add("amount", i.Value);
                v = obj; return true;
            };

        /// <summary>
        /// Reverses the two converters above, reading the same "id" and "amount" keys.
        /// </summary>
        static LitJson.Converter<JValue, KeyValuePair<int, int>> s_rejectedFromJson =
            (JValue v, out KeyValuePair<int, int> i) => {
                i = new KeyValuePair<int, int>(v.Int("id"), v.Int("amount"));
                return true;
            };

        static LitJson.Converter<JValue, KeyValuePair<int, int>> s_acceptedFromJson =
            (JValue v, out KeyValuePair<int, int> i) => {
                i = new KeyValuePair<int, int>(v.Int("id"), v.Int("amount"));
                return true;
            };

        /// <summary>
        /// Ids of zero or less are ignored. The list is searched from the end and only the first
        /// match is removed. The offer is recorded as accepted or rejected and marked ended in the
        /// cache even if it was not in the active list.
        /// </summary>
        public void EndOffer(int id, int amount, bool accepted) {
            if(id <= 0) { return; }
            for (int i = _activeOffers.Count - 1; i >= 0; --i) {
                if (_activeOffers[i].id == id) {
                    _activeOffers.RemoveAt(i);
                    // The update event is deferred to the next Step rather than fired here.
                    _shouldReportUpdate = true;
                    break;
                }
            }
            if (accepted) {
                _offersAcceptedRecently.Add(
                    new KeyValuePair<int, int>(id, amount));
                _player.LogAction("offer.accepted", new JObject(1) {
                    { "id", id },
                    { "amount", amount }
                });
            } else {
                _offersRejectedRecently.Add(
                    new KeyValuePair<int, int>(id, amount));
                _player.LogAction("offer.rejected", new JObject(1) {
                    { "id", id },
                    { "amount", amount }
                });
            }
            // Called last, so the offer is already out of the active list when the cache records
            // the end.
            _player.cache.offers.MarkEnded(id);
        }

        /// <summary>
        /// An offer in the active list reports Active, whatever the cache says; any other id is
        /// resolved by the offer cache.
        /// </summary>
        public OfferStatus CheckOffer(int id) {
            for(int i = 0; i < _activeOffers.Count; ++i) {
                if (_activeOffers[i].id == id) {
                    return OfferStatus.Active;
                }
            }
            return _player.cache.offers.CheckOffer(id);
        }


        public void Initialize(Player player) {
            _player = player;
            // Any change to the offer cache raises shouldCheck through OnOffersChanged.
            _player.cache.offers.onChanged.AddListener(OnOffersChanged);
        }


        /// <summary>
        /// Expected to be called once per update with the elapsed time. The first event flush
        /// delivers updates flagged since the last Step, for example by the refresh coroutine; the
        /// second one delivers updates from CheckEnded in this call.
        /// </summary>
        public void Step(float dt) {
            if(_shouldReportUpdate) {
                _shouldReportUpdate = false;
                onOffersUpdated.Fire(this);
            }
            bool ended = false;
            // Reads the cache through the global current player rather than the stored _player.
            var cache = GlobalSingleton<Player>.current.cache.offers;
            for(int i = 0; i < _activeOffers.Count; ++i) {
                // An offer ends here when its own Step returns false or when the cache already
                // holds a status above Ended for it; the actual removal happens in CheckEnded.
                if(!_activeOffers[i].Step(dt)
                    || (int)cache.CheckOffer(_activeOffers[i].id) > (int)OfferStatus.Ended) {
                    shouldCheck = true;
                    ended = true;
                }
            }
            if(ended) {
                CheckEnded();
                // Logs the frame delta and the local UTC offset along with the check.
                GlobalSingleton<Player>.current.LogAction("offer.checkEnded", new JObject() {
                    { "deltaTime", dt },
                    { "timezone", System.TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now).ToString() }
                });
            }
            if(_shouldReportUpdate) {
                _shouldReportUpdate = false;
                onOffersUpdated.Fire(this);
            }
        }


        /// <summary>
        /// Replaces the active list with the saved one. Entries that are not objects, have id &lt;=
        /// 0, have a missing or unregistered type, or whose own ReadJson fails are rejected.
        /// Missing priority defaults to 5 and missing parentId to -1.
        /// </summary>
        public void ReadJson(JObject obj, DateTime baseTimestampUtc) {
            Offer.Reset();
            lastOfferEndedTimeUtc = obj.DateTimeUtc("lastOfferEndedTime");
            _activeOffers.Clear();
            obj.Array("activeOffers").Fill(_activeOffers, (JValue v, out Offer offer) => {
                if(v == null || v.ValueType != JValueType.Object) {
                    offer = null;
                    return false;
                }
                int id = v.Int("id");
                string type = v.String("type");
                int priority = v.Int("priority", 5);
                int parentId = v.Int("parentId", -1);
                string product = v.String("product");
                OfferBuilder builder;
                if(id <= 0 || string.IsNullOrEmpty(type) || !_offerTypes.TryGetValue(type, out builder)) {
                    offer = null;
                    return false;
                }
                offer = builder(id, type, priority, parentId, product);
                if(!offer.ReadJson((JObject)v, baseTimestampUtc)) {
                    offer = null;
                    return false;
                }
                return true;
            });
            // Loaded offers may be stale, so a refresh check is requested.
            shouldCheck = true;
        }


        /// <summary>
        /// Writes keys only when there is something to write: ReadJson handles a missing
        /// "activeOffers", and lastOfferEndedTime is left out while it is MinValue.
        /// </summary>
        public void WriteJson(JObject obj) {
            if(lastOfferEndedTimeUtc != DateTime.MinValue) {
                obj["lastOfferEndedTime"] = lastOfferEndedTimeUtc;
            }
            if(_activeOffers.Count > 0) {
                obj["activeOffers"] = new JArray()
                    .AddRange(_activeOffers, s_offerToJson);
            }
        }


        /// <summary>
        /// Requests a refresh pass. If the coroutine is already running, the raised _shouldRefresh
        /// makes it loop once more. If there is no host behaviour, nothing starts but the request
        /// flag stays set. Exceptions are logged, not thrown.
        /// </summary>
        public void RefreshOffers() {
            try {
                _shouldRefresh = true;
                shouldCheck = false;
                if(!_refreshInProcess && _player.hostBehaviour) {
                    _refreshInProcess = true;
                    _player.hostBehaviour.StartCoroutine(RefreshOffersCoroutine());
                }
            } catch(Exception ex) {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Moves the recent lists into the dump lists and returns them as {"rejected": [...],
        /// "accepted": [...]}, with only the non-empty keys, or null when both are empty. The
        /// cookie must be passed back to DumpClear once the data is stored. Until then the dump
        /// keeps growing, so a second DumpSave before clearing returns the entries from both calls.
        /// </summary>
        public JValue DumpSave(out int cookie) {
            cookie = ++_offersCounter;
            _offersRejectedDump.AddRange(_offersRejectedRecently);
            _offersRejectedRecently.Clear();
            _offersAcceptedDump.AddRange(_offersAcceptedRecently);
            _offersAcceptedRecently.Clear();
            int nonEmptyCount =
                (_offersRejectedDump.Count > 0 ? 1 : 0) +
                (_offersAcceptedDump.Count > 0 ? 1 : 0);
            if (nonEmptyCount == 0) {
                return null;
            }
            JObject ret = new JObject(nonEmptyCount);
            if (_offersRejectedDump.Count > 0) {
                ret["rejected"] = new JArray(_offersRejectedDump.Count).AddRange(_offersRejectedDump, s_rejectedToJson);
            }
            if (_offersAcceptedDump.Count > 0) {
                ret["accepted"] = new JArray(_offersAcceptedDump.Count).AddRange(_offersAcceptedDump, s_acceptedToJson);
            }
            return ret;
        }

        /// <summary>
        /// Ignores stale cookies. If DumpSave ran again after the cookie was issued, the dump now
        /// holds newer entries and is kept.
        /// </summary>
        public void DumpClear(int cookie) {
            if (cookie != _offersCounter) { return; }
            _offersRejectedDump.Clear();
            _offersAcceptedDump.Clear();
        }

        /// <summary>
        /// Replaces both dump lists with previously dumped data and drops the recent lists.
        /// Incrementing the counter makes every outstanding cookie stale, so an earlier DumpClear
        /// cannot erase the recovered data.
        /// </summary>
        public void DumpRecover(JValue data) {
            ++_offersCounter;
            _offersRejectedDump.Clear();
            var rejected = data.Value("rejected");
            if (rejected != null && rejected.ValueType == JValueType.Array) {
                ((JArray)rejected).Fill(_offersRejectedDump, s_rejectedFromJson);
            }
            _offersRejectedRecently.Clear();
            _offersAcceptedDump.Clear();
            var accepted = data.Value("accepted");
            if (accepted != null && accepted.ValueType == JValueType.Array) {
                ((JArray)accepted).Fill(_offersAcceptedDump, s_acceptedFromJson);
            }
            _offersAcceptedRecently.Clear();
        }


        private void OnOffersChanged(OffersCache player) {
            shouldCheck = true;
        }


        /// <summary>
        /// A candidate must be unknown (status None), and, when it has a parent, that parent must
        /// not have reached Ended or beyond.
        /// </summary>
        private bool CheckOfferAvailable(ref OfferInfoCache offer, DateTime nowUtc) {
            if(CheckOffer(offer.id) != OfferStatus.None) {
                return false;
            }
            if(offer.parentId > 0 && CheckOffer(offer.parentId) >= OfferStatus.Ended) {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Each pass of the outer loop retires ended offers, computes the best (lowest) active
        /// priority, then walks the cache entries, filtering and building them. Plain offers are
        /// activated at once; children and complex offers are collected in offersMap and activated
        /// together at the end of the pass. The showcase is fetched at most once per coroutine run.
        /// </summary>
        private IEnumerator RefreshOffersCoroutine() {
            IapShowcase showcase = null;
            while(_shouldRefresh) {
                _shouldRefresh = false;
                var nowUtc = DateTime.UtcNow;
                // Lower numbers take precedence. With active priorities 3 and 5, topPriority is 3,
                // so a candidate with priority 5 is skipped unless forced, while one with priority
                // 2 can pass.
                int topPriority = int.MaxValue;
                CheckEnded();
                for(int i = 0; i < _activeOffers.Count; ++i) {
                    int offerPriority = _activeOffers[i].priority;
                    if(offerPriority < topPriority) {
                        topPriority = offerPriority;
                    }
                }
                if(!_player.isOnline) {
                    // Offline passes still retire ended offers but add none; _shouldRefresh is
                    // already cleared, so the loop ends unless another refresh was requested.
                    continue;
                }
                // Offers with an embargo are considered only when nothing is active at the start
                // of the pass.
                bool allowEmbargo = activeOffers.Count == 0;
                var cacheOffers = _player.cache.offers;
                Dictionary<int, List<KeyValuePair<OfferInfoCache, Offer>>> offersMap = null;
                for(int i = 0; i < cacheOffers.offers.Count; ++i) {
                    var offerInfo = cacheOffers.offers[i];

                    if(!CheckOfferAvailable(ref offerInfo, nowUtc)) {
                        continue;
                    }
                    if(offerInfo.v > OffersVersion) {
                        continue;
                    }
                    // topPriority also drops as offers are activated during this pass, so later
                    // entries compete with those offers too.
                    if(offerInfo.priority > topPriority && !offerInfo.force) {
                        continue;
                    }
                    // The active window is half-open: activeFrom is inclusive and activeTo is
                    // exclusive.
                    if(nowUtc < offerInfo.activeFrom
                       || nowUtc >= offerInfo.activeTo) {
                        continue;
                    }
                    OfferBuilder builder;
                    if(!_offerTypes.TryGetValue(offerInfo.type, out builder)) {
                        continue;
                    }
                    // Embargo is in seconds since lastOfferEndedTimeUtc. With an embargo of 3600
                    // and the last offer ending 30 minutes ago, the entry is skipped; it also
                    // passes when no offer has ever ended.
                    var embargo = offerInfo.raw.Double("embargo");
                    if(embargo > 0 && (
                        !allowEmbargo
                        || (
                            lastOfferEndedTimeUtc != DateTime.MinValue
                            && nowUtc < lastOfferEndedTimeUtc.AddSeconds(embargo)
                        )
                    )) {
                        continue;
                    }
                    if(!CheckConditions(ref offerInfo)) {
                        continue;
                    }
                    // For offers tied to a store product, the store must accept payments, the
                    // showcase must load successfully and be allowed, and it must list the product
                    // as available.
                    if(!string.IsNullOrEmpty(offerInfo.productId)) {
                        if(!IapManager.current.CanMakePayments) {
                            continue;
                        }
                        if(showcase == null) {
                            showcase = IapManager.current.GetShowcase();
                            // Yields one frame at a time until the showcase finishes loading.
                            while(!showcase.IsLoaded) {
                                yield return null;
                            }
                        }
                        if(!showcase.IsSuccessful || !showcase.IsAllowed) {
                            continue;
                        }
                        bool hasProduct = false;
                        for(int j = 0; j < showcase.Products.Length; ++j) {
                            if(showcase.Products[j].IsAvailable
                               && showcase.Products[j].Id == offerInfo.productId) {
                                hasProduct = true;
                                break;
                            }
                        }
                        if(!hasProduct) {
                            continue;
                        }
                    }
                    // A child may proceed only if its parent was already grouped earlier in this
                    // pass or is active now. A child that appears in the cache list before its
                    // complex parent is therefore skipped in this pass.
                    if(offerInfo.parentId > 0
                       && (offersMap == null || !offersMap.ContainsKey(offerInfo.parentId))
                       && CheckOffer(offerInfo.parentId) != OfferStatus.Active) {
                        continue;
                    }
                    Offer offer;
                    // Disposing the request is tied to this block; the continue and break
                    // statements inside still leave through the using, so the request is always
                    // disposed.
                    using(var request = Remote.current.DescribeOffer(offerInfo.id)) {
                        while(request.status == RemoteRequestStatus.Working) {
                            yield return null;
                        }
                        if(request.status != RemoteRequestStatus.Success) {
                            if(request.error != null && request.error.CheckOffline()) {
                                // When the failure is an offline error, the whole cache walk
                                // stops, but groups already collected are still processed below;
                                // any other failure skips only this entry.
                                break;
                            }
                            continue;
                        }
                        var typeId = request.result.String("type");
                        // When the description names a different type that is registered,
                        // TryGetValue replaces builder with that type's factory, while the cached
                        // type string is still passed as typeId. An unregistered different type
                        // skips the entry.
                        if (!String.IsNullOrEmpty(typeId) && typeId != offerInfo.type &&
                            !_offerTypes.TryGetValue(typeId, out builder)) {
                            continue;
                        }
                        // The description may name its own product. It goes through the same store
                        // checks, and it is used only when the cache entry has no productId.
                        string product = request.result.String("product");
                        if (!string.IsNullOrEmpty(product)) {
                            if (!IapManager.current.CanMakePayments) {
                                continue;
                            }
                            if (showcase == null) {
                                showcase = IapManager.current.GetShowcase();
                                while (!showcase.IsLoaded) {
                                    yield return null;
                                }
                            }
                            if (!showcase.IsSuccessful || !showcase.IsAllowed) {
                                continue;
                            }
                            bool hasProduct = false;
                            for (int j = 0; j < showcase.Products.Length; ++j) {
                                if (showcase.Products[j].IsAvailable
                                   && showcase.Products[j].Id == product) {
                                    hasProduct = true;
                                    break;
                                }
                            }
                            if (!hasProduct) {
                                continue;
                            }
                        }

                        offer = builder(
                            offerInfo.id, offerInfo.type, offerInfo.priority, offerInfo.parentId,
                            !string.IsNullOrEmpty(offerInfo.productId) ? offerInfo.productId : product);

                        // The subclass fills itself from the remote description; if it fails, the
                        // built offer is discarded.
                        if (!offer.ReadRequest(ref offerInfo, request)) {
                            continue;
                        }
                    }

                    // A child joins its parent's existing group; otherwise it opens a new group
                    // keyed by the parent id when the parent is already active. A parent that is
                    // neither grouped nor active only produces a warning, and the child is
                    // dropped.
                    if (offer.parentId > 0) {
                        List<KeyValuePair<OfferInfoCache, Offer>> parentOffer;
                        if (offersMap != null && offersMap.TryGetValue(offer.parentId, out parentOffer)) {
                            parentOffer.Add(new KeyValuePair<OfferInfoCache, Offer>(offerInfo, offer));
                        } else if (CheckOffer(offer.parentId) == OfferStatus.Active) {
                            parentOffer = new List<KeyValuePair<OfferInfoCache, Offer>>();
                            parentOffer.Add(new KeyValuePair<OfferInfoCache, Offer>(offerInfo, offer));
                            if (offersMap == null) {
                                offersMap = new Dictionary<int, List<KeyValuePair<OfferInfoCache, Offer>>>();
                            }
                            offersMap[offer.parentId] = parentOffer;
                        } else {
                            Debug.LogWarningFormat("bad sort offer cache: missing parent {0}", offer.parentId);
                        }
                    } else if (Array.IndexOf(ComplexOffersList, offer.typeId) >= 0) {
                        if (offersMap == null) {
                            offersMap = new Dictionary<int, List<KeyValuePair<OfferInfoCache, Offer>>>();
                        }
                        var childOffer = new List<KeyValuePair<OfferInfoCache, Offer>>();
                        childOffer.Add(new KeyValuePair<OfferInfoCache, Offer>(offerInfo, offer));
                        offersMap[offer.id] = childOffer;
                    } else {
                        ActivateOffer(offer, ref offerInfo, ref topPriority);
                        _shouldReportUpdate = true;
                    }
                }

                // Groups are activated only here, after the walk, so a complex offer and its
                // children become active together in the same pass.
                if (offersMap != null) {
                    foreach (var v in offersMap) {
                        if (!CheckComplexBundleActivate(v)) {
                            continue;
                        }
                        var offersList = v.Value;
                        if (offersList != null && offersList.Count > 0) {
                            for (int i = 0; i < offersList.Count; ++i) {
                                var info = offersList[i].Key;
                                ActivateOffer(offersList[i].Value, ref info, ref topPriority);
                            }
                            _shouldReportUpdate = true;
                        }
                    }
                }
            }
            _refreshInProcess = false;
            yield break;
        }

        /// <summary>
        /// Saves after every single activation. The priority is lowered through ref so that later
        /// candidates in the same pass face the new best priority.
        /// </summary>
        private void ActivateOffer(Offer offer, ref OfferInfoCache offerInfo, ref int topPriority) {
            _activeOffers.Add(offer);
            _player.LogAction("offer.activate", new JObject(1) { { "id", offer.id } });
            _player.Save();
            if (offerInfo.priority < topPriority) {
                topPriority = offerInfo.priority;
            }
        }

        /// <summary>
        /// Rejects a group made of one entry whose parentId is -1, which is a complex offer that
        /// gathered no children. Groups of children under an already-active parent, or a complex
        /// offer with at least one child, pass.
        /// </summary>
        private bool CheckComplexBundleActivate(KeyValuePair<int, List<KeyValuePair<OfferInfoCache, Offer>>> offer) {
            return !(offer.Value.Count == 1 && offer.Value[0].Key.parentId == -1);
        }


        /// <summary>
        /// Walks backwards so removals keep the remaining indices valid. Offers with a cache status
        /// above Ended are ended and removed here. Offers that expired locally are only collected,
        /// then passed to EndOffer after the loop, because EndOffer also removes from this list.
        /// </summary>
        private void CheckEnded() {
            bool offersEnded = false;
            List<OfferEndInfo> endedExpired = null;
            for (int i = _activeOffers.Count - 1; i >= 0; --i) {
                var offer = _activeOffers[i];
                var status = _player.cache.offers.CheckOffer(offer.id);
                if (status > OfferStatus.Ended) {
                    offer.End();
                    // End runs before the removal, so the slot is checked again and removed only
                    // if it still holds this offer.
                    if (i < _activeOffers.Count && _activeOffers[i] == offer) {
                        _activeOffers.RemoveAt(i);
                        _player.LogAction("offer.ended", new JObject(2) {
                            { "id", offer.id },
                            { "accepted", status == OfferStatus.Accepted }
                        });
                    }
                    offersEnded = true;
                } else if (offer.isExpired) {
                    if(endedExpired == null) {
                        endedExpired = new List<OfferEndInfo>();
                    }
                    // The fields are copied while the offer is still in the list; EndOffer then
                    // removes it and logs the accepted or rejected amount.
                    endedExpired.Add(new OfferEndInfo {
                        id = offer.id,
                        amountBuy = offer.amountBuy,
                        isAccepted = offer.isAccepted
                    });
                    offersEnded = true;
                }
            }
            if(endedExpired != null) {
                for(int i = 0; i < endedExpired.Count; ++i) {
                    EndOffer(
                        endedExpired[i].id,
                        endedExpired[i].amountBuy,
                        endedExpired[i].isAccepted);
                }
                _player.Save();
                endedExpired = null;
            }
            if (offersEnded) {
                // The time is stamped only when the list becomes empty, which starts the embargo
                // clock used by refresh.
                if (_activeOffers.Count == 0) {
                    lastOfferEndedTimeUtc = DateTime.UtcNow;
                }
                _shouldReportUpdate = true;
            }
        }

        /// <summary>
        /// Every key in the "when" object must name a known condition and pass (logical AND); an
        /// unknown key makes the offer unavailable. A missing "when" object, or an empty one, lets
        /// the offer through.
        /// </summary>
        private bool CheckConditions(ref OfferInfoCache offer) {
            var conditions = offer.raw.Object("when");
            if(conditions == null) {
                return true;
            }
            foreach(var condition in conditions) {
                ConditionPredicate conditionPredicate;
                if(!s_offerConditions.TryGetValue(condition.Key, out conditionPredicate)) {
                    return false;
                }
                if(!conditionPredicate(ref offer, condition.Value, _player)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Snapshot of an expired offer, taken so that EndOffer can run after the CheckEnded loop
        /// has finished.
        /// </summary>
        private struct OfferEndInfo
        {
            public int id;
            public int amountBuy;
            public bool isAccepted;
        }
    }
}
