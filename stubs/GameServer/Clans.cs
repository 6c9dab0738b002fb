// Game server stand-in: clans with their members, roles and chat, resource and creature requests, the clan ladder,
// the clan events of the config with the stars the members' games report and the chests they earn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace GameServer
{
    /// <summary>
    /// Clans live in a dictionary by id, and each account points back to its clan through ClanId
    /// and Role, while a clan keeps only member ids that MembersOf resolves against the account
    /// list. AddClanHandlers registers the clan requests, which check roles against the config's
    /// permission bits before changing membership, posting chat or asking for resources. Messages
    /// from every clan share one increasing id counter, and a request's message data holds the
    /// amounts that Donate and Collect update in place. EventNow advances the event number lazily
    /// on each call, so stars, chests and event times all follow it.
    /// </summary>
    class Message
    {
        public long Id;
        public int Type, Author;
        public DateTime TimeUtc;
        public JsonObject Data;
    }

    class Clan
    {
        public int Id, Entry, MinRating;
        public string Name, Info, Language;
        public readonly List<int> Members = new List<int>();
        public readonly List<Message> Messages = new List<Message>();
    }

    public partial class Server
    {
        const int Candidate = 0, Leader = 1, Member = 2, Elder = 3, ViceLeader = 4;
        const int TextMessage = 0, ResourceMessage = 2, DuelMessage = 3, RaidbossMessage = 4, CreatureMessage = 5;

        // The ClanPermissions bit that lets a member promote, demote or kick one of each role.
        static readonly Dictionary<int, int> PromoteBit = new Dictionary<int, int> { { Candidate, 1 << 2 }, { Member, 1 << 3 }, { Elder, 1 << 4 }, { ViceLeader, 1 << 5 } };
        static readonly Dictionary<int, int> DemoteBit = new Dictionary<int, int> { { ViceLeader, 1 << 6 }, { Elder, 1 << 7 } };
        static readonly Dictionary<int, int> KickBit = new Dictionary<int, int> { { Candidate, 1 << 8 }, { Member, 1 << 9 }, { Elder, 1 << 10 }, { ViceLeader, 1 << 11 } };
        static readonly Dictionary<int, int> Promoted = new Dictionary<int, int> { { Candidate, Member }, { Member, Elder }, { Elder, ViceLeader }, { ViceLeader, Leader } };
        static readonly Dictionary<int, int> Demoted = new Dictionary<int, int> { { ViceLeader, Elder }, { Elder, Member } };

        readonly Dictionary<int, Clan> _clans = new Dictionary<int, Clan>();
        long _messages;

        // The clan events of the config, one after another from the server's start, numbered from 1 (the one now, and when
        // it began); the stars each player's game reported in each; the events whose chest each player has opened.
        int _eventId = 1;
        DateTime _eventStartUtc = DateTime.UtcNow;
        readonly Dictionary<Account, Dictionary<int, int>> _eventStars = new Dictionary<Account, Dictionary<int, int>>();
        readonly HashSet<Tuple<Account, int>> _clanChests = new HashSet<Tuple<Account, int>>();

        IEnumerable<Account> MembersOf(Clan clan)
        {
            return clan.Members.Select(id => _accounts.First(a => a.Id == id));
        }

        int RatingOf(Clan clan)
        {
            return MembersOf(clan).Sum(a => a.Rating);
        }

        int StarsOf(Clan clan, int eventId = 0)
        {
            return MembersOf(clan).Sum(a => StarsOf(a, eventId == 0 ? EventNow() : eventId));
        }

        int Permissions(int role)
        {
            return (int)_config["permissions"][role];
        }

        void AddClanHandlers()
        {
            _handlers["clan.list"] = r =>
            {
                var filter = r.Get("filter");
                var language = r.Bool("language") ? r.Get("l") : null;
                var found = _clans.Values.Where(c => (string.IsNullOrEmpty(filter) || c.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
                    && (language == null || c.Language == "" || c.Language == language));
                var clans = new JsonArray();
                foreach (var clan in found.Take(r.Int("count", 20)))
                    clans.Add(new JsonObject { ["id"] = clan.Id, ["name"] = clan.Name, ["stars"] = StarsOf(clan), ["size"] = clan.Members.Count, ["minRating"] = clan.MinRating, ["type"] = clan.Entry });
                return new JsonObject { ["clans"] = clans };
            };
            _handlers["clan.create"] = r =>
            {
                var name = (r.Get("name") ?? "").Trim();
                if (r.Account.Registration == Guest)
                    throw new Failure("not_registered");
                if (r.Account.ClanId != 0)
                    throw new Failure("already_in_clan");
                if (name.Length < ConfigInt("minClanNameLength") || name.Length > ConfigInt("maxClanNameLength") || !Regex.IsMatch(name, @"^[ \w]*$"))
                    throw new Failure("invalid_name");
                if (_clans.Values.Any(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
                    throw new Failure("name_exists");
                var created = new Clan { Id = _clans.Count + 1, Name = name, Info = "", Language = r.Get("l") ?? "" };
                _clans[created.Id] = created;
                Enter(r.Account, created, Leader);
                return new JsonObject { ["id"] = created.Id };
            };
            _handlers["clan.get"] = r =>
            {
                var clan = r.Int("id") == 0 ? OwnClan(r.Account) : FindClan(r.Int("id"));
                var member = r.Account.ClanId == clan.Id;
                var now = EventNow();
                var participants = new JsonArray();
                foreach (var account in MembersOf(clan))
                    participants.Add(new JsonObject
                    {
                        ["id"] = account.Id,
                        ["name"] = account.Name,
                        ["rating"] = account.Rating,
                        ["stars"] = StarsOf(account, now),
                        ["prevEventStarsValue"] = StarsOf(account, now - 1),
                        ["role"] = account.Role,
                        ["isOnline"] = DateTime.UtcNow - account.LastSeenUtc < TimeSpan.FromMinutes(5),
                        ["timeLapse"] = (int)(DateTime.UtcNow - account.LastSeenUtc).TotalSeconds,
                    });
                return new JsonObject
                {
                    ["id"] = clan.Id,
                    ["name"] = clan.Name,
                    ["info"] = clan.Info,
                    ["minRating"] = clan.MinRating,
                    ["entry"] = clan.Entry,
                    ["rating"] = RatingOf(clan),
                    ["stars"] = StarsOf(clan, now),
                    ["prevStars"] = StarsOf(clan, now - 1),
                    ["timeNow"] = Time(DateTime.UtcNow),
                    ["currentEvent"] = ClanEvent(now),
                    ["previousEvent"] = ClanEvent(now - 1),
                    ["upcomingEvent"] = ClanEvent(now + 1),
                    ["topPlayersCount"] = _config["clanEvent"]["topPlayersCount"].DeepClone(),
                    ["rewardedPlayersCount"] = _config["clanEvent"]["rewardedPlayersCount"].DeepClone(),
                    ["language"] = clan.Language,
                    ["permissions"] = member ? Permissions(r.Account.Role) : 0,
                    ["countUnreadMessages"] = member ? clan.Messages.Count(m => m.Id > r.Long("lastMessageId")) : 0,
                    ["participants"] = participants,
                };
            };
            _handlers["clan.edit"] = r =>
            {
                var clan = FindClan(r.Int("id"));
                if (r.Account.ClanId != clan.Id || (Permissions(r.Account.Role) & 2) == 0)
                    throw new Failure("not_allowed");
                if (r.Get("info") != null)
                    clan.Info = r.Get("info");
                if (r.Get("entry") != null)
                    clan.Entry = r.Int("entry");
                if (r.Get("minRating") != null)
                    clan.MinRating = r.Int("minRating");
                if (r.Get("language") != null)
                    clan.Language = r.Get("language");
                return null;
            };
            _handlers["clan.join"] = r =>
            {
                var clan = FindClan(r.Int("id"));
                if (r.Account.ClanId != 0)
                    throw new Failure("already_in_clan");
                if (r.Account.Registration == Guest)
                    throw new Failure("not_registered");
                if (r.Account.Rating < clan.MinRating)
                    throw new Failure("rating");
                if (clan.Members.Count >= ConfigInt("clanMaxSize"))
                    throw new Failure("max_players");
                Enter(r.Account, clan, clan.Entry == 0 ? Member : Candidate);
                return new JsonObject { ["timeCurrent"] = Time(DateTime.UtcNow), ["isFirstClan"] = true, ["currentEvent"] = ClanEvent(EventNow()) };
            };
            _handlers["clan.member"] = r =>
            {
                var clan = OwnClan(r.Account);
                var target = _accounts.FirstOrDefault(a => a.Id == r.Int("id") && a.ClanId == clan.Id);
                if (target == null)
                    throw new Failure("not_found");
                var action = r.Get("action");
                var permissions = Permissions(r.Account.Role);
                int bit;
                if (action == "kick")
                {
                    if (target == r.Account && target.Role == Leader && clan.Members.Count > 1)
                        throw new Failure("bad_state");
                    if (target != r.Account && (!KickBit.TryGetValue(target.Role, out bit) || (permissions & bit) == 0))
                        throw new Failure("not_allowed");
                    clan.Members.Remove(target.Id);
                    target.ClanId = 0;
                    if (clan.Members.Count == 0)
                        _clans.Remove(clan.Id);
                }
                else if (action == "promote" || action == "demote")
                {
                    var bits = action == "promote" ? PromoteBit : DemoteBit;
                    if (target == r.Account || !bits.TryGetValue(target.Role, out bit) || (permissions & bit) == 0)
                        throw new Failure("not_allowed");
                    var changes = new JsonArray();
                    if (action == "promote" && target.Role == ViceLeader)
                    {
                        r.Account.Role = ViceLeader;
                        changes.Add(new JsonObject { ["id"] = r.Account.Id, ["role"] = ViceLeader });
                    }
                    target.Role = action == "promote" ? Promoted[target.Role] : Demoted[target.Role];
                    changes.Add(new JsonObject { ["id"] = target.Id, ["role"] = target.Role });
                    return new JsonObject { ["changes"] = changes };
                }
                else
                    throw new Failure("unknown_action");
                return null;
            };
            _handlers["clan.messages"] = r =>
            {
                var clan = OwnClan(r.Account);
                var ids = new HashSet<long>((r.Json("ids") as JsonArray ?? new JsonArray()).Select(id => (long)id));
                return Messages(r.Account, clan, clan.Messages.Where(m => m.Id > r.Long("fromId") || ids.Contains(m.Id)));
            };
            _handlers["clan.post"] = r =>
            {
                var clan = OwnClan(r.Account);
                var text = r.Get("text");
                if (string.IsNullOrWhiteSpace(text))
                    throw new Failure("invalid_input");
                Post(clan, r.Account, TextMessage, new JsonObject { ["body"] = text, ["role"] = r.Account.Role });
                return Messages(r.Account, clan, clan.Messages.Where(m => m.Id > r.Long("maxId")));
            };
            _handlers["clan.request.items"] = r => new JsonObject { ["items"] = Config("requestItems"), ["donation"] = r.Account.Donated };
            _handlers["clan.request.creatures"] = r => new JsonObject { ["data"] = Config("requestCreatures"), ["extra"] = new JsonObject { ["donation"] = r.Account.Donated } };
            _handlers["clan.request.resource"] = r =>
            {
                var item = _config["requestItems"].AsArray().FirstOrDefault(i => (string)i["resId"] == r.Get("resourceId") || (string)i["id"] == r.Get("resourceId"));
                if (item == null)
                    throw new Failure("invalid_input");
                return Ask(r.Account, ResourceMessage, (string)item["resId"], (int)item["amount"]);
            };
            // A creature is asked for one at a time, paid with the points the asker's donations earned.
            _handlers["clan.request.creature"] = r =>
            {
                if (r.Int("cost") <= 0 || r.Int("cost") > r.Account.Donated)
                    throw new Failure("invalid_input");
                var asked = Ask(r.Account, CreatureMessage, r.Get("creature"), 1);
                r.Account.Donated -= r.Int("cost");
                return asked;
            };
            _handlers["clan.ladder"] = r =>
            {
                var ladder = new JsonArray();
                foreach (var clan in _clans.Values.OrderByDescending(c => RatingOf(c)).Take(ConfigInt("ladderSize")))
                    ladder.Add(new JsonObject { ["id"] = clan.Id, ["name"] = clan.Name, ["rating"] = RatingOf(clan), ["size"] = clan.Members.Count, ["stars"] = StarsOf(clan), ["locale"] = clan.Language });
                return new JsonObject { ["isCluster"] = r.Bool("global"), ["maxCount"] = ConfigInt("ladderSize"), ["ladder"] = ladder };
            };
            _handlers["raidboss.check"] = r =>
            {
                var clan = FindClan(r.Int("clanId"));
                var request = clan.Messages.LastOrDefault(m => m.Type == RaidbossMessage);
                var posted = clan.Messages.LastOrDefault(m => m.Type == TextMessage || m.Type == ResourceMessage);
                return new JsonObject
                {
                    ["lastRequest"] = request == null ? null : Time(request.TimeUtc),
                    ["lastPostedTextMessageId"] = posted == null ? null : posted.Id.ToString(),
                    ["lastPostedTextMessageType"] = posted == null ? null : posted.Type.ToString(),
                };
            };
        }

        Clan FindClan(int id)
        {
            Clan clan;
            if (!_clans.TryGetValue(id, out clan))
                throw new Failure("not_found");
            return clan;
        }

        Clan OwnClan(Account account)
        {
            if (account.ClanId == 0)
                throw new Failure("not_found");
            return _clans[account.ClanId];
        }

        // All the stars the player's game reported, or those of one event.
        int StarsOf(Account account)
        {
            Dictionary<int, int> stars;
            return _eventStars.TryGetValue(account, out stars) ? stars.Values.Sum() : 0;
        }

        int StarsOf(Account account, int eventId)
        {
            Dictionary<int, int> stars;
            int count;
            return _eventStars.TryGetValue(account, out stars) && stars.TryGetValue(eventId, out count) ? count : 0;
        }

        // The stars a save's extra reports, those the player earned since its last save, count in the event now.
        void Contribute(Account account, JsonObject extra)
        {
            var stars = extra["stars"] == null ? 0 : (int)extra["stars"];
            if (stars <= 0)
                return;
            if (!_eventStars.ContainsKey(account))
                _eventStars[account] = new Dictionary<int, int>();
            _eventStars[account][EventNow()] = StarsOf(account, EventNow()) + stars;
        }

        int EventNow()
        {
            var seconds = (int)_config["clanEvent"]["seconds"];
            for (; DateTime.UtcNow >= _eventStartUtc.AddSeconds(seconds); _eventId++)
                _eventStartUtc = _eventStartUtc.AddSeconds(seconds);
            return _eventId;
        }

        /// <summary>The operators end the clan event now, and the next one begins (as a week's wait would bring it).</summary>
        public void NextClanEvent()
        {
            lock (_lock)
            {
                _eventId = EventNow() + 1;
                _eventStartUtc = DateTime.UtcNow;
            }
        }

        JsonObject ClanEvent(int id)
        {
            if (id < 1)
                return null;
            var seconds = (int)_config["clanEvent"]["seconds"];
            var from = _eventStartUtc.AddSeconds((double)(id - EventNow()) * seconds);
            return new JsonObject
            {
                ["id"] = id,
                ["type"] = _config["clanEvent"]["type"].DeepClone(),
                ["activeFrom"] = Time(from),
                ["activeTo"] = Time(from.AddSeconds(seconds)),
                ["data"] = _config["clanEvent"]["data"].DeepClone(),
            };
        }

        // The chest of the event just ended for a player of the clan who brought stars to it, once: the level the clan's
        // stars reached in the event's table (the first contributor's two higher and the next ones' one, when enough took
        // part), rolled from it: gold, then for each slot a creature of the rareness its weights roll.
        void RollClanChest(Account account, JsonObject operation)
        {
            var clan = OwnClan(account);
            var id = (int)operation["serverId"];
            var data = _config["clanEvent"]["data"];
            var level = data["chestTable"].AsArray().Count(stars => (int)stars <= StarsOf(clan, id)) - 1;
            if (id != EventNow() - 1 || level < 0 || StarsOf(account, id) == 0 || !_clanChests.Add(Tuple.Create(account, id)))
                throw new Failure("not_available");
            var contributors = MembersOf(clan).Where(a => StarsOf(a, id) > 0).OrderByDescending(a => StarsOf(a, id)).ToList();
            var place = contributors.IndexOf(account);
            if (contributors.Count >= (int)_config["clanEvent"]["topPlayersCount"])
                level += place == 0 ? 2 : place < (int)_config["clanEvent"]["rewardedPlayersCount"] ? 1 : 0;
            var slots = data["numSlots"].AsArray();
            level = Math.Min(level, slots.Count - 1);
            var result = new JsonArray { new JsonObject { ["type"] = "gold", ["gold"] = (level + 1) * 500 } };
            for (var i = 1; i < slots[level].AsArray().Count; i++)
            {
                var weights = data["weightSlots"][(int)slots[level][i]].AsArray().Select(w => (int)w).ToList();
                var roll = _random.Next(weights.Sum());
                var rareness = 0;
                while (roll >= weights[rareness])
                    roll -= weights[rareness++];
                var creatures = _config["clanEvent"]["creatures"][new[] { "Common", "Rare", "Elite", "Legend" }[rareness]].AsArray();
                var unit = new JsonObject { ["id"] = creatures[_random.Next(creatures.Count)].DeepClone(), ["count"] = data["amountUnit"][level][i].DeepClone() };
                result.Add(new JsonObject { ["type"] = "unit", ["unit"] = unit });
            }
            operation["chestResult"] = result;
        }

        void Enter(Account account, Clan clan, int role)
        {
            clan.Members.Add(account.Id);
            account.ClanId = clan.Id;
            account.Role = role;
        }

        Message Post(Clan clan, Account author, int type, JsonObject data)
        {
            var message = new Message { Id = ++_messages, Type = type, Author = author.Id, TimeUtc = DateTime.UtcNow, Data = data };
            clan.Messages.Add(message);
            return message;
        }

        JsonObject Messages(Account viewer, Clan clan, IEnumerable<Message> messages)
        {
            var now = DateTime.UtcNow;
            var list = new JsonArray();
            foreach (var message in messages)
            {
                var item = message.Data.DeepClone().AsObject();
                item["id"] = message.Id;
                item["type"] = message.Type;
                item["author"] = _accounts.First(a => a.Id == message.Author).Name;
                item["isSelf"] = message.Author == viewer.Id;
                item["timestamp"] = Time(message.TimeUtc);
                list.Add(item);
            }
            return new JsonObject
            {
                ["now"] = Time(now),
                ["messages"] = list,
                ["canAskResources"] = now >= viewer.AskAvailableUtc,
                ["timeToAskResource"] = Math.Max(0, (int)(viewer.AskAvailableUtc - now).TotalSeconds),
                ["canStartRaidbossBattle"] = now >= viewer.RaidbossAvailableUtc,
                ["canConnectRaidbossBattle"] = true,
                ["onlinePlayers"] = MembersOf(clan).Count(a => now - a.LastSeenUtc < TimeSpan.FromMinutes(5)),
                ["bossSelectionConfig"] = Config("bossSelection"),
            };
        }

        JsonObject Ask(Account account, int type, string id, int amount)
        {
            var clan = OwnClan(account);
            var now = DateTime.UtcNow;
            if (now < account.AskAvailableUtc)
                throw new Failure("too_often", new JsonObject { ["currentTime"] = Time(now), ["availableTime"] = Time(account.AskAvailableUtc) });
            account.AskAvailableUtc = now.AddSeconds(ConfigInt("askCooldownSeconds"));
            var message = Post(clan, account, type, new JsonObject
            {
                ["resourceId"] = id,
                ["totalAmount"] = amount,
                ["currentAmount"] = 0,
                ["expireTime"] = Time(now.AddSeconds(ConfigInt("askLifetimeSeconds"))),
            });
            return new JsonObject { ["messageId"] = message.Id };
        }

        Message FindRequest(Account account, JsonObject operation)
        {
            var clan = OwnClan(account);
            var id = (long)operation["serverId"];
            var message = clan.Messages.FirstOrDefault(m => m.Id == id && (m.Type == ResourceMessage || m.Type == CreatureMessage));
            if (message == null)
                throw new Failure("not_available");
            return message;
        }

        void Donate(Account account, JsonObject operation, string amountKey)
        {
            var message = FindRequest(account, operation);
            var current = (int)message.Data["currentAmount"];
            var total = (int)message.Data["totalAmount"];
            var amount = (int)operation[amountKey];
            var expired = DateTime.Parse((string)message.Data["expireTime"]).ToUniversalTime() < DateTime.UtcNow;
            if (expired || message.Author == account.Id || amount <= 0 || current + amount > total)
                throw new Failure("not_available");
            message.Data["currentAmount"] = current + amount;
            message.Data["maxDonated"] = current + amount == total;
            account.Donated += amount * ConfigInt("donationPoints");
            operation["goldReward"] = amount * ConfigInt("donationGold");
        }

        void Collect(Account account, JsonObject operation, string amountKey)
        {
            var message = FindRequest(account, operation);
            var collected = message.Data["collected"] == null ? 0 : (int)message.Data["collected"];
            var amount = (int)message.Data["currentAmount"] - collected;
            if (message.Author != account.Id || amount <= 0)
                throw new Failure("not_available");
            message.Data["collected"] = collected + amount;
            operation[amountKey] = amount;
        }
    }
}
