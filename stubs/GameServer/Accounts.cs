// Game server stand-in: players by session token, their saves, reserved exchange operations, names,
// e-mail accounts, payments and offers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace GameServer
{
    class Account
    {
        public int Id;
        public string Session, Name, Email, Password, Social;
        public int Registration, Rating, Prestige, ClanId, Role, Donated;
        public DateTime RegisteredUtc, NewGameUtc, LastSeenUtc, LastSaveUtc, RaidbossAvailableUtc, AskAvailableUtc;
        public JsonObject Save, Army;
        public JsonObject Extra = new JsonObject();
        public readonly List<JsonObject> Reserved = new List<JsonObject>();
        public readonly JsonArray Parcels = new JsonArray();
        public readonly JsonArray Defenses = new JsonArray();
        public readonly HashSet<int> ArmedOffers = new HashSet<int>();
        public readonly HashSet<int> AcceptedOffers = new HashSet<int>();
        public readonly Dictionary<int, int> Presents = new Dictionary<int, int>();
    }

    public partial class Server
    {
        // Registration types as the game's RegisterType numbers them (a social network's user is registered with the
        // network's number); a registered player, not a guest, is in the ladder and may join clans.
        const int Guest = 1, EmailRegistration = 2;

        const int ResourceSend = 1, ResourceReceive = 2, EnchantItem = 3, CreatureChest = 6, Chest = 7, UnitRefill = 9, ClanChest = 10, RaidbossCooldown = 11, CreatureSend = 12, CreatureReceive = 13;

        // The parcel item types by the game's ParcelItemType numbers, named as an offer's contents name them.
        static readonly string[] ParcelTypes = { "none", "diamonds", "gold", "chest", "creature", "creaturePercent", "scroll", "item", "resource", "spell", "itemAmulet", "suitableItem", "blessing", "skin", "chestResources", "chestRandom", "creaturePlayer" };

        readonly Dictionary<string, Account> _sessions = new Dictionary<string, Account>();
        readonly List<Account> _accounts = new List<Account>();
        readonly Random _random = new Random();
        int _parcels;

        void AddAccountHandlers()
        {
            Open("config", r => Config("client").AsObject());
            // A login without a session is a new guest; one with a session the server no longer knows is refused.
            Open("login", r =>
            {
                var account = string.IsNullOrEmpty(r.Get("session")) ? NewAccount() : FindBySession(r.Get("session"));
                if (account == null)
                    throw new Failure("not_authenticated");
                r.Account = account;
                return Login(account);
            });
            Open("continue", r =>
            {
                var account = FindBySession(r.Get("session"));
                if (account == null)
                    throw new Failure("not_authenticated");
                r.Account = account;
                return Login(account);
            });
            Open("email.login", r =>
            {
                var account = _accounts.FirstOrDefault(a => a.Email != null && a.Email.Equals(r.Get("email"), StringComparison.OrdinalIgnoreCase));
                if (account == null)
                    throw new Failure("invalid_credentials");
                if (account.Password != r.Get("password"))
                    throw new Failure("invalid_password");
                _sessions.Remove(account.Session);
                account.Session = NewToken();
                _sessions[account.Session] = account;
                r.Account = account;
                return Login(account);
            });
            // A social network's user: the account that signed in as that user before, else the session's guest (which
            // becomes registered with the network), else a new account.
            Open("social.login", r =>
            {
                if (string.IsNullOrEmpty(r.Get("id")))
                    throw new Failure("invalid_input");
                var social = r.Int("network") + ":" + r.Get("id");
                var account = _accounts.FirstOrDefault(a => a.Social == social);
                if (account == null)
                {
                    var guest = FindBySession(r.Get("session"));
                    account = guest != null && guest.Registration == Guest ? guest : NewAccount();
                    account.Social = social;
                    account.Registration = r.Int("network");
                    account.Name = account.Name ?? r.Get("name");
                    account.RegisteredUtc = DateTime.UtcNow;
                }
                _sessions.Remove(account.Session);
                account.Session = NewToken();
                _sessions[account.Session] = account;
                r.Account = account;
                return Login(account);
            });
            Open("email.check", r =>
            {
                CheckRegistration(r.Get("name"), r.Get("email"), r.Get("password"), null);
                return null;
            });
            Open("email.reset", r =>
            {
                if (!_accounts.Any(a => a.Email != null && a.Email.Equals(r.Get("email"), StringComparison.OrdinalIgnoreCase)))
                    throw new Failure("invalid_credentials");
                return null;
            });
            _handlers["email.register"] = r =>
            {
                if (r.Account.Registration == EmailRegistration)
                    throw new Failure("already_registered");
                CheckRegistration(r.Get("name"), r.Get("email"), r.Get("password"), r.Account);
                r.Account.Name = r.Get("name").Trim();
                r.Account.Email = r.Get("email").Trim();
                r.Account.Password = r.Get("password");
                r.Account.Registration = EmailRegistration;
                r.Account.RegisteredUtc = DateTime.UtcNow;
                return new JsonObject { ["success"] = true };
            };
            _handlers["nickname"] = r =>
            {
                CheckName(r.Get("name"), r.Account, "name_exists");
                r.Account.Name = r.Get("name").Trim();
                return null;
            };
            // The accounts of the social network's users named, with their ids there.
            _handlers["social.players"] = r =>
            {
                var players = new JsonArray();
                foreach (var id in (r.Get("ids") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var account = _accounts.FirstOrDefault(a => a.Social == r.Int("network") + ":" + id);
                    if (account == null)
                        continue;
                    var player = Profile(account);
                    player["socialId"] = id;
                    player["clanId"] = account.ClanId;
                    players.Add(player);
                }
                return new JsonObject { ["players"] = players };
            };
            _handlers["save"] = Store;
            _handlers["exchange.reserve"] = Reserve;
            // A profile shows the army the player last brought to a ranked duel, its defence.
            _handlers["profile"] = r =>
            {
                var account = Find(r.Int("id"));
                return Fighter(account, account.Army);
            };
            _handlers["status"] = r => null;
            _handlers["ping"] = r => null;
            _handlers["item.enchantment"] = r =>
            {
                var result = new JsonObject();
                foreach (var pair in _config["enchantment"].AsObject())
                {
                    var price = pair.Value;
                    result[pair.Key] = new JsonObject
                    {
                        ["cost"] = new JsonObject { ["currency"] = pair.Key, ["value"] = (int)price["base"] + (int)price["step"] * r.Int("level") },
                        ["chance"] = EnchantChance(pair.Key, r.Int("level")),
                        ["pricePerMinute"] = price["pricePerMinute"].DeepClone(),
                        ["currentCooldown"] = 0,
                    };
                }
                return result;
            };
            _handlers["offer.describe"] = r => Offer(r.Int("id"));
            _handlers["offer.refresh"] = r =>
            {
                var offer = Offer(r.Int("id"));
                int given;
                offer["amount"] = r.Account.Presents.TryGetValue(r.Int("id"), out given) ? given : 0;
                return offer;
            };
            _handlers["offer.arm"] = r =>
            {
                var id = r.Int("id");
                Offer(id);
                if (r.Bool("disarm"))
                    r.Account.ArmedOffers.Remove(id);
                else if (!r.Account.ArmedOffers.Add(id))
                    throw new Failure("already_accepted");
                return new JsonObject { ["success"] = true };
            };
            // How many of each item of a complex bundle the player has bought.
            _handlers["offer.items"] = r =>
            {
                var items = new JsonObject();
                foreach (var id in r.Get("ids").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    Offer(int.Parse(id));
                    items[id] = r.Account.AcceptedOffers.Contains(int.Parse(id)) ? 1 : 0;
                }
                return items;
            };
        }

        void Open(string action, Handler handler)
        {
            _handlers[action] = handler;
            _open.Add(action);
        }

        Account FindBySession(string session)
        {
            Account account;
            return session != null && _sessions.TryGetValue(session, out account) ? account : null;
        }

        Account Find(int id)
        {
            var account = _accounts.FirstOrDefault(a => a.Id == id);
            if (account == null)
                throw new Failure("not_found");
            return account;
        }

        string NewToken()
        {
            var bytes = new byte[16];
            _random.NextBytes(bytes);
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        Account NewAccount()
        {
            var account = new Account
            {
                Id = _accounts.Count + 1,
                Session = NewToken(),
                Registration = Guest,
                Rating = ConfigInt("startRating"),
                NewGameUtc = DateTime.UtcNow,
                RaidbossAvailableUtc = DateTime.UtcNow,
                AskAvailableUtc = DateTime.UtcNow,
            };
            _accounts.Add(account);
            _sessions[account.Session] = account;
            return account;
        }

        JsonObject Login(Account account)
        {
            return new JsonObject
            {
                ["session"] = account.Session,
                ["userId"] = account.Id,
                ["save"] = account.Save == null ? null : account.Save.DeepClone(),
                ["lastTimeSaveUtc"] = account.Save == null ? null : Time(account.LastSaveUtc),
            };
        }

        JsonObject Status(Account account)
        {
            var clan = account.ClanId == 0 ? null : _clans[account.ClanId];
            var status = new JsonObject
            {
                ["userId"] = account.Id.ToString(),
                ["registration"] = account.Registration,
                ["name"] = account.Name,
                ["isRegistered"] = account.Registration != Guest,
                ["rating"] = account.Rating,
                ["newGameTime"] = Time(account.NewGameUtc),
                ["clans"] = clan == null
                    ? new JsonObject { ["id"] = 0, ["name"] = "", ["role"] = 0, ["permissions"] = 0, ["maxSize"] = ConfigInt("clanMaxSize") }
                    : new JsonObject
                    {
                        ["id"] = clan.Id,
                        ["name"] = clan.Name,
                        ["locale"] = clan.Language,
                        ["role"] = account.Role,
                        ["permissions"] = Permissions(account.Role),
                        ["stars"] = StarsOf(clan),
                        ["rating"] = RatingOf(clan),
                        ["maxSize"] = ConfigInt("clanMaxSize"),
                        ["maxIdMessages"] = clan.Messages.Count == 0 ? 0 : clan.Messages[clan.Messages.Count - 1].Id,
                    },
                ["parcels"] = account.Parcels.DeepClone(),
            };
            foreach (var value in _config["status"].AsObject())
                status[value.Key] = value.Value.DeepClone();
            // Players short of gold are offered the gold shop below the config's level, and pay what they lack in diamonds from it.
            status["buyingGoldDirectly"] = ((int?)account.Save?["level"] ?? 1) >= ConfigInt("buyingGoldDirectlyLevel");
            var offers = new JsonArray();
            foreach (var offer in _config["offers"].AsObject())
            {
                var available = new JsonObject { ["id"] = int.Parse(offer.Key) };
                foreach (var key in new[] { "type", "product", "priority", "parentId", "force" })
                    available[key] = offer.Value[key]?.DeepClone();
                offers.Add(available);
            }
            status["offers"] = new JsonObject { ["available"] = offers, ["accepted"] = new JsonArray(account.AcceptedOffers.Select(id => (JsonNode)id).ToArray()) };
            if (account.RegisteredUtc != DateTime.MinValue)
                status["registrationTime"] = Time(account.RegisteredUtc);
            return status;
        }

        void CheckName(string name, Account self, string takenCode)
        {
            name = (name ?? "").Trim();
            if (name.Length < ConfigInt("minNameLength") || !Regex.IsMatch(name, @"^[ \w]*$"))
                throw new Failure("invalid_name", new JsonObject { ["minNameLength"] = ConfigInt("minNameLength") });
            if (_accounts.Any(a => a != self && name.Equals(a.Name, StringComparison.OrdinalIgnoreCase)))
                throw new Failure(takenCode);
        }

        void CheckRegistration(string name, string email, string password, Account self)
        {
            CheckName(name, self, "name_occupied");
            email = (email ?? "").Trim();
            if (email.Length == 0)
                throw new Failure("email_required");
            if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                throw new Failure("invalid_email");
            if (_accounts.Any(a => a != self && email.Equals(a.Email, StringComparison.OrdinalIgnoreCase)))
                throw new Failure("email_in_use");
            if ((password ?? "").Length < ConfigInt("minPasswordLength"))
                throw new Failure("invalid_password", new JsonObject { ["minPasswordLength"] = ConfigInt("minPasswordLength") });
        }

        static bool SameOperation(JsonNode a, JsonNode b)
        {
            foreach (var key in new[] { "type", "timestamp", "serverId" })
                if (!JsonNode.DeepEquals(a[key], b[key]))
                    return false;
            return true;
        }

        JsonObject Store(Request r)
        {
            var save = r.Json("save") as JsonObject;
            if (save == null)
                throw new Failure("invalid_input");
            var account = r.Account;
            var operations = (save["exchangeOperations"] as JsonArray ?? new JsonArray()).ToList();
            var failed = new JsonArray();
            foreach (var operation in operations.Where(o => !account.Reserved.Any(m => SameOperation(m, o))))
            {
                var failure = operation.DeepClone().AsObject();
                failure["code"] = "not_reserved";
                failed.Add(failure);
            }
            if (failed.Count > 0)
                throw new Failure("exchange_failed", new JsonObject { ["failedOperations"] = failed });
            var completed = new JsonArray();
            foreach (var operation in operations)
            {
                var reserved = account.Reserved.First(o => SameOperation(o, operation));
                account.Reserved.Remove(reserved);
                if ((int)reserved["type"] == EnchantItem)
                    reserved["success"] = _random.NextDouble() < EnchantChance((string)reserved["slot"], (int)reserved["level"]);
                if ((int)reserved["type"] == UnitRefill)
                    reserved["refill"] = Refill(save);
                if ((int)reserved["type"] == Chest && reserved["results"] == null)
                    reserved["chestResult"] = RollChest(_config["chests"][reserved["chestType"].ToString()] as JsonArray);
                if ((int)reserved["type"] == CreatureChest)
                    OpenCreatureChest(reserved);
                completed.Add(reserved);
            }
            account.Save = save;
            account.LastSaveUtc = DateTime.UtcNow;
            var extra = r.Json("extra") as JsonObject;
            if (extra != null)
            {
                account.Extra = extra;
                Contribute(account, extra);
            }
            var consumed = r.Json("consumedParcels") as JsonArray;
            foreach (var id in consumed ?? new JsonArray())
            {
                var key = id is JsonObject ? id["id"] : id;
                var parcel = account.Parcels.FirstOrDefault(p => JsonNode.DeepEquals(p["id"], key));
                if (parcel != null)
                    account.Parcels.Remove(parcel);
            }
            return new JsonObject { ["exchangeOperations"] = completed };
        }

        // The chance an enchantment of an item at a level succeeds, paid in the currency named.
        double EnchantChance(string currency, int level)
        {
            var price = _config["enchantment"][currency];
            return price == null ? 0 : Math.Max(0.1, (double)price["chance"] - 0.1 * level);
        }

        JsonObject Reserve(Request r)
        {
            var operation = r.Json("operation") as JsonObject;
            if (operation == null || operation["type"] == null)
                throw new Failure("invalid_input");
            var account = r.Account;
            var type = (int)operation["type"];
            if (type == RaidbossCooldown)
                account.RaidbossAvailableUtc = DateTime.UtcNow;

            else if (type == ResourceSend || type == CreatureSend)
                Donate(account, operation, type == ResourceSend ? "resourceAmount" : "amount");
            else if (type == ResourceReceive || type == CreatureReceive)
                Collect(account, operation, type == ResourceReceive ? "resourceAmount" : "amount");
            else if (type == ClanChest)
                RollClanChest(account, operation);
            if (account.Reserved.Any(o => SameOperation(o, operation)))
                throw new Failure("already_reserved");
            account.Reserved.Add(operation);
            return new JsonObject { ["exchangeOperation"] = operation.DeepClone() };
        }

        // The army shop's slots: for each, one of its creatures (config unitRefill) that the player's save holds and no
        // slot before holds, or none.
        JsonArray Refill(JsonObject save)
        {
            var owned = (save["units"] as JsonArray ?? new JsonArray()).Select(u => (string)u["id"]).ToList();
            var refill = new List<string>();
            foreach (var slot in _config["unitRefill"].AsArray())
            {
                var creatures = slot.AsArray().Select(c => (string)c).Where(c => owned.Contains(c) && !refill.Contains(c)).ToList();
                refill.Add(creatures.Count == 0 ? "" : creatures[_random.Next(creatures.Count)]);
            }
            return new JsonArray(refill.Select(c => (JsonNode)c).ToArray());
        }

        // A chest the client leaves to the server (by its chest type) gets its contents rolled from the config's table: an
        // entry gives its type's amount, or, where it lists ids under a key (unit, resource), one of them with its count.
        JsonArray RollChest(JsonArray table)
        {
            if (table == null)
                return null;
            var result = new JsonArray();
            foreach (var entry in table)
            {
                var type = (string)entry["type"];
                var count = _random.Next((int)entry["min"], (int)entry["max"] + 1);
                var ids = entry.AsObject().FirstOrDefault(p => p.Value is JsonArray);
                var item = new JsonObject { ["type"] = type };
                if (ids.Value == null)
                    item[type] = count;
                else
                    item[ids.Key] = new JsonObject { ["id"] = ids.Value[_random.Next(ids.Value.AsArray().Count)].DeepClone(), ["count"] = count };
                result.Add(item);
            }
            return result;
        }

        // A creature chest offer's chest: its table's creatures, and whether the offer's creature joins them, by the
        // chance of a player without it or with it.
        void OpenCreatureChest(JsonObject operation)
        {
            var offer = Offer((int)operation["serverId"]);
            operation["chestResult"] = RollChest(offer["chest"] as JsonArray);
            var chance = (double)offer["data"][(bool)operation["initialProbability"] ? "primaryProbability" : "secondaryProbability"];
            operation["success"] = _random.NextDouble() < chance;
        }

        JsonObject Profile(Account account)
        {
            var profile = account.Extra.DeepClone().AsObject();
            profile["id"] = account.Id;
            profile["name"] = account.Name;
            profile["rating"] = account.Rating;
            profile["clanName"] = account.ClanId == 0 ? null : _clans[account.ClanId].Name;
            if (profile["level"] == null && account.Save != null)
                profile["level"] = account.Save["level"] == null ? null : account.Save["level"].DeepClone();
            return profile;
        }

        JsonObject Offer(int id)
        {
            var offer = _config["offers"][id.ToString()];
            if (offer == null)
                throw new Failure("not_available");
            return offer.DeepClone().AsObject();
        }

        JsonObject Pay(Dictionary<string, string> form)
        {
            string value;
            form.TryGetValue("action", out value);
            var products = _config["products"].AsArray();
            if (value == "prepare")
            {
                string session;
                form.TryGetValue("session", out session);
                var account = FindBySession(session);
                if (account == null)
                    return new JsonObject { ["error_code"] = "not_authenticated" };
                var reply = new JsonObject
                {
                    ["error_code"] = "0",
                    ["cache"] = 3600,
                    ["billing"] = true,
                    ["uid"] = account.Id.ToString(),
                    ["items_count"] = products.Count,
                };
                for (var i = 0; i < products.Count; ++i)
                    reply["item_" + i] = string.Join("|", (string)products[i]["id"], (string)products[i]["store"], (int)products[i]["diamonds"], (int)products[i]["bonus"]);
                return reply;
            }
            if (value == "purchase")
            {
                string uid, product, purchase;
                form.TryGetValue("uid", out uid);
                form.TryGetValue("product", out product);
                form.TryGetValue("purchase", out purchase);
                int id;
                var account = int.TryParse(uid, out id) ? _accounts.FirstOrDefault(a => a.Id == id) : null;
                var bought = products.FirstOrDefault(p => (string)p["store"] == product);
                if (account == null || bought == null || string.IsNullOrEmpty(purchase))
                    return new JsonObject { ["success"] = false, ["finished"] = false, ["problem"] = 1 };
                // The offer armed for this product is accepted with its purchase, and a bundle gives its contents.
                JsonArray contents = null;
                foreach (var offer in account.ArmedOffers.Where(o => (string)_config["offers"][o.ToString()]["product"] == (string)bought["id"]).ToList())
                {
                    account.ArmedOffers.Remove(offer);
                    account.AcceptedOffers.Add(offer);
                    contents = _config["offers"][offer.ToString()]["data"]?["items"] as JsonArray ?? contents;
                }
                var order = "order-" + (_parcels + 1);
                var diamonds = (int)bought["diamonds"] + (int)bought["bonus"];
                AddParcel(account, Contents(contents ?? new JsonArray(new JsonObject { ["type"] = "diamonds", ["amount"] = diamonds }), order));
                // A present bundle gives its gift with each purchase of its least diamonds, as many times as it says.
                foreach (var present in _config["offers"].AsObject().Where(o => (string)o.Value["type"] == "presentBundle"))
                {
                    int given;
                    account.Presents.TryGetValue(int.Parse(present.Key), out given);
                    if (diamonds >= (int)present.Value["data"]["minDiamonds"] && given < (int)present.Value["maxAmount"])
                    {
                        account.Presents[int.Parse(present.Key)] = given + 1;
                        AddParcel(account, Contents(present.Value["data"]["items"].AsArray(), order));
                    }
                }
                return new JsonObject { ["success"] = true, ["finished"] = true, ["order_id"] = order, ["problem"] = 0 };
            }
            return null;
        }

        // A purchase's parcel: the first of the contents (named as an offer names them), the others its extra items.
        static JsonObject Contents(JsonArray contents, string order)
        {
            var items = contents.Select(c => new JsonObject
            {
                ["type"] = Array.IndexOf(ParcelTypes, (string)c["type"]),
                ["itemId"] = c["itemId"]?.DeepClone(),
                ["itemLevel"] = c["itemLevel"]?.DeepClone(),
                ["amount"] = c["amount"]?.DeepClone(),
            }).ToList();
            var parcel = items[0];
            parcel["source"] = "purchase";
            parcel["extra"] = new JsonObject { ["orderId"] = order };
            if (items.Count > 1)
                parcel["extraItems"] = new JsonArray(items.Skip(1).ToArray());
            return parcel;
        }

        void AddParcel(Account account, JsonObject parcel)
        {
            parcel["id"] = ++_parcels;
            account.Parcels.Add(parcel);
        }

        // An operator's gift sent to the running server: a POST to /gift with the player's userId and the parcel (JSON) as form fields.
        JsonObject Gift(Dictionary<string, string> form)
        {
            string userId, parcel;
            form.TryGetValue("userId", out userId);
            form.TryGetValue("parcel", out parcel);
            int id;
            var account = int.TryParse(userId, out id) ? _accounts.FirstOrDefault(a => a.Id == id) : null;
            var gift = string.IsNullOrEmpty(parcel) ? null : JsonNode.Parse(parcel) as JsonObject;
            if (account == null || gift == null)
                return new JsonObject { ["success"] = false };
            AddParcel(account, gift);
            return new JsonObject { ["success"] = true, ["id"] = gift["id"].DeepClone() };
        }

        /// <summary>The operators' gift to a player: a parcel (type, itemId, amount as the game reads them) that comes with the player's next status.</summary>
        public void Gift(int userId, JsonObject parcel)
        {
            lock (_lock)
                AddParcel(Find(userId), parcel);
        }
    }
}
