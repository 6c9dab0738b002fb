/*
 * Sends the game's server calls. Each public method packs its fields with Form and hands them,
 * with an action name and the configured api hosts, to a request object. Track starts that request
 * as a coroutine on a hidden host object kept across scene loads, so the caller only attaches
 * completion handlers. Authenticate stores the session token that a successful login returns, and
 * Secure attaches that token to later requests. Both set isAuthenticated to false when the server
 * answers not_authenticated, while unsecure calls carry no token and leave this state alone.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline.Core
{
    /// <summary>
    /// The game server's client: each call posts its action with its fields to the api servers of the config.
    /// Requests run to their end by themselves, so a caller may only wait for OnCompleted.
    /// </summary>
    public class Remote : GlobalSingleton<Remote>
    {
        /// <summary>
        /// Empty component whose only use here is to give Track a MonoBehaviour to start coroutines
        /// on.
        /// </summary>
        class Host : MonoBehaviour
        {
        }

        /// <summary>
        /// Created lazily by Track. Unity's null test on it also catches a destroyed host, which is
        /// then rebuilt.
        /// </summary>
        Host _host;

        /// <summary>
        /// Set by a successful authentication or directly by ContinueGame, and cleared by Logout.
        /// Secure reads it at the moment each request is built, so requests already made keep the
        /// old token.
        /// </summary>
        public string remoteSessionToken { get; private set; }

        public bool isOnline { get; set; }

        /// <summary>False once the server has refused the session (another device took it over).</summary>
        public bool isAuthenticated { get; private set; } = true;

        /// <summary>
        /// Read from the game config on every call, so a changed server list applies to the next
        /// request made.
        /// </summary>
        static string[] hosts
        {
            get { return GameConfig.server.GetApiServers(); }
        }

        public RemoteRequestUnsecure GetConfig()
        {
            // Sent with no form fields and no session token.
            return Track(new RemoteRequestUnsecure(hosts, "config", null));
        }

        /// <summary>
        /// Logs in with the session given, or as a new guest without one.
        /// </summary>
        public RemoteRequestAuth Login(string sessionToken)
        {
            // The token is not stored here; Authenticate's handler stores the session the server
            // returns. A null sessionToken makes Form drop the field, which is how the guest case
            // is sent.
            return Authenticate("login", Form("session", sessionToken));
        }

        public RemoteRequestAuth ContinueGame(string sessionToken)
        {
            // Stored before the request completes, so secure calls made while it runs already
            // carry this token. On success the handler replaces it with the server's session.
            remoteSessionToken = sessionToken;
            return Authenticate("continue", Form("session", sessionToken));
        }

        public RemoteRequestAuth AuthenticateEmail(string email, string password, string sessionToken)
        {
            return Authenticate("email.login", Form("email", email, "password", password, "session", sessionToken));
        }

        /// <summary>
        /// Logs in with the account of a social network's user, which the session's guest becomes the first time.
        /// </summary>
        public RemoteRequestAuth SocialLogin(int network, string id, string name, string sessionToken)
        {
            return Authenticate("social.login", Form("network", network, "id", id, "name", name, "session", sessionToken));
        }

        /// <summary>The players among a social network's users: their ids there and their accounts.</summary>
        public RemoteRequestSecure GetSocialPlayers(int network, IEnumerable<string> ids)
        {
            // The ids go as one comma-joined field. An empty sequence sends an empty string, which
            // Form keeps because only null values are dropped.
            return Secure("social.players", Form("network", network, "ids", string.Join(",", ids)));
        }

        public RemoteRequestUnsecure CheckEmail(string email, string name, string password)
        {
            return Track(new RemoteRequestUnsecure(hosts, "email.check", Form("email", email, "name", name, "password", password)));
        }

        public RemoteRequestUnsecure ResetEmailPassword(string email)
        {
            return Track(new RemoteRequestUnsecure(hosts, "email.reset", Form("email", email)));
        }

        public void Logout()
        {
            // Resets both auth fields, so after logout isAuthenticated reads true again until a
            // secure call is refused.
            remoteSessionToken = null;
            isAuthenticated = true;
        }

        public RemoteRequestSecure RegisterEmail(string name, string email, string password)
        {
            return Secure("email.register", Form("name", name, "email", email, "password", password));
        }

        public RemoteRequestSecure ChangeNickname(string name)
        {
            return Secure("nickname", Form("name", name));
        }

        public RemoteRequestSecure RefreshStatus()
        {
            // The only call here that asks Secure for fullStatus; the others take the default
            // false.
            return Secure("status", null, true);
        }

        public RemoteRequestSecure Ping()
        {
            return Secure("ping", null);
        }

        public RemoteRequestSecure Save(JObject save, string log, JValue consumedParcels, JValue offersEnded, JObject extra)
        {
            return Secure("save", Form("save", save, "log", log, "consumedParcels", consumedParcels, "offers", offersEnded, "extra", extra));
        }

        public RemoteRequestSecure ReserveExchangeOperation(JObject operation)
        {
            return Secure("exchange.reserve", Form("operation", operation));
        }

        public RemoteRequestSecure GetProfile(int playerId)
        {
            return Secure("profile", Form("id", playerId));
        }

        public RemoteRequestSecure GetItemEnchantment(PlayerItemData item)
        {
            return Secure("item.enchantment", Form("item", item.name, "level", item.level));
        }

        public RemoteRequestSecure ListClans(int count, string filter, int rating, bool filterLanguage)
        {
            return Secure("clan.list", Form("count", count, "filter", filter, "rating", rating, "language", filterLanguage));
        }

        public RemoteRequestSecure GetClan(int id, long lastMessageId = 0)
        {
            return Secure("clan.get", Form("id", id, "lastMessageId", lastMessageId));
        }

        public RemoteRequestSecure CreateClan(string name)
        {
            return Secure("clan.create", Form("name", name));
        }

        public RemoteRequestSecure EditClan(int id, string info = null, int entry = -1, int minRating = -1, string language = null)
        {
            // A negative entry or minRating becomes null, and a null info or language stays null,
            // so Form omits them. For example, EditClan(7, entry: 2) sends only id=7 and entry=2.
            return Secure("clan.edit", Form("id", id, "info", info, "entry", entry < 0 ? null : (object)entry,
                "minRating", minRating < 0 ? null : (object)minRating, "language", language));
        }

        public RemoteRequestSecure JoinClan(int id)
        {
            return Secure("clan.join", Form("id", id));
        }

        public RemoteRequestSecure MemberClan(string action, int id)
        {
            return Secure("clan.member", Form("action", action, "id", id));
        }

        public RemoteRequestSecure GetClanMessages(long fromId, List<long> ids = null)
        {
            // A null ids list leaves array null, so the ids field is omitted. Otherwise each id
            // becomes one element of a JArray.
            JArray array = null;
            if (ids != null)
            {
                array = new JArray(ids.Count);
                foreach (var id in ids)
                    array.Add(id);
            }
            return Secure("clan.messages", Form("fromId", fromId, "ids", array));
        }

        public RemoteRequestSecure PostClanMessage(string text, long maxId)
        {
            return Secure("clan.post", Form("text", text, "maxId", maxId));
        }

        public RemoteRequestSecure GetAvaiableRequestItems()
        {
            return Secure("clan.request.items", null);
        }

        public RemoteRequestSecure GetAskCreaturesConfiguration()
        {
            return Secure("clan.request.creatures", null);
        }

        public RemoteRequestSecure ClanSendResourceRequest(string resourceId, long fromMessageId)
        {
            return Secure("clan.request.resource", Form("resourceId", resourceId, "fromMessageId", fromMessageId));
        }

        public RemoteRequestSecure ClanSendCreatureRequest(string creature, int cost, long fromMessageId)
        {
            return Secure("clan.request.creature", Form("creature", creature, "cost", cost, "fromMessageId", fromMessageId));
        }

        public RemoteRequestSecure GetClansLadder(bool global)
        {
            return Secure("clan.ladder", Form("global", global));
        }

        public RemoteRequestSecure MatchDuel(DuelsMatchingMode mode, int? eventId, long? clanDuelId, bool isRaidbossDuel,
            string[] army, bool friendlyPvp, JObject campaignParams, BossComplexity complexity)
        {
            // Same pattern as GetClanMessages: a null army omits the field, otherwise the unit
            // names go as a JArray.
            JArray armyArray = null;
            if (army != null)
            {
                armyArray = new JArray(army.Length);
                foreach (var unit in army)
                    armyArray.Add(unit);
            }
            // Enums are cast to int before Form. A null eventId or clanDuelId is dropped, and a
            // set one is sent as its number.
            return Secure("duel.match", Form("mode", (int)mode, "eventId", eventId, "clanDuelId", clanDuelId,
                "raidboss", isRaidbossDuel, "army", armyArray, "friendly", friendlyPvp, "campaignParams", campaignParams,
                "complexity", (int)complexity, "player", DuelsConfiguration.MakePlayerArmyJson(-1, true, friendlyPvp)));
        }

        public RemoteRequestSecure EndDuel(RemoteEndDuelData data)
        {
            return Secure("duel.end", Form("enemyId", data.enemyId, "win", data.win, "isOnline", data.isOnline,
                "ignoreRating", data.ignoreRating, "kills", data.kills, "loss", data.enemyLossFactor));
        }

        public RemoteRequestSecure GetDuelsStatus()
        {
            return Secure("duel.status", null);
        }

        public RemoteRequestSecure GetLadder(bool global)
        {
            return Secure("duel.ladder", Form("global", global));
        }

        public RemoteRequestSecure GetOnlineArena()
        {
            return Secure("arena", null);
        }

        public RemoteRequestSecure GetRaidbossBattle(bool connected, bool isStoryBattle, BossComplexity complexity)
        {
            return Secure("raidboss.battle", Form("connected", connected, "story", isStoryBattle, "complexity", (int)complexity));
        }

        public RemoteRequestSecure CheckBossBattle(int clanId)
        {
            return Secure("raidboss.check", Form("clanId", clanId));
        }

        public RemoteRequestSecure CheckBossBattleAvailable()
        {
            return Secure("raidboss.available", null);
        }

        public RemoteRequestSecure ArmOffer(int offerId, bool disarm, int rand)
        {
            return Secure("offer.arm", Form("id", offerId, "disarm", disarm, "rand", rand));
        }

        public RemoteRequestSecure DescribeOffer(int offerId)
        {
            return Secure("offer.describe", Form("id", offerId));
        }

        public RemoteRequestSecure RefreshOffer(int offerId)
        {
            return Secure("offer.refresh", Form("id", offerId));
        }

        public RemoteRequestSecure GetComplexItems(List<int> ids)
        {
            return Secure("offer.items", Form("ids", string.Join(",", ids)));
        }

        /// <summary>
        /// Every call that needs a session goes through here. A not_authenticated error code sets
        /// isAuthenticated to false; other errors and successes leave it as it is.
        /// </summary>
        RemoteRequestSecure Secure(string action, WWWForm form, bool fullStatus = false)
        {
            var request = Track(new RemoteRequestSecure(remoteSessionToken, hosts, action, form, fullStatus));
            request.OnCompleted(r =>
            {
                if (r.error != null && r.error.code == "not_authenticated")
                    isAuthenticated = false;
            });
            return request;
        }

        /// <summary>
        /// On success, the server's session string becomes remoteSessionToken and isAuthenticated
        /// goes back to true. A not_authenticated error sets it false, and other errors change
        /// nothing.
        /// </summary>
        RemoteRequestAuth Authenticate(string action, WWWForm form)
        {
            var request = Track(new RemoteRequestAuth(hosts, action, form));
            request.OnCompleted(r =>
            {
                if (r.error == null)
                {
                    remoteSessionToken = r.result.String("session");
                    isAuthenticated = true;
                }
                else if (r.error.code == "not_authenticated")
                    isAuthenticated = false;
            });
            return request;
        }

        /// <summary>
        /// Starts each request as soon as it is made, before the caller gets it back. The host
        /// GameObject is kept with DontDestroyOnLoad, so loading a scene does not stop running
        /// requests.
        /// </summary>
        T Track<T>(T request) where T : RemoteRequest
        {
            if (!_host)
            {
                var go = new GameObject("Remote");
                UnityEngine.Object.DontDestroyOnLoad(go);
                _host = go.AddComponent<Host>();
            }
            _host.StartCoroutine(request);
            return request;
        }

        /// <summary>
        /// Builds a form from alternating name and value arguments, and the names must be strings.
        /// Null values are skipped, JValue values are sent as JSON text, bools as 1 or 0, and
        /// anything else through invariant-culture formatting so numbers do not depend on the
        /// device locale. For example, Form("id", 5, "disarm", true, "info", null) yields id=5 and
        /// disarm=1. A trailing name without a value is ignored by the i + 1 &lt; Length test.
        /// </summary>
        static WWWForm Form(params object[] fields)
        {
            var form = new WWWForm();
            for (int i = 0; i + 1 < fields.Length; i += 2)
            {
                var value = fields[i + 1];
                if (value == null)
                    continue;
                var json = value as JValue;
                form.AddField((string)fields[i], json != null ? json.ToJson()
                    : value is bool ? ((bool)value ? "1" : "0")
                    : Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            return form;
        }
    }
}
