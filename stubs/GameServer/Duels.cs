// Game server stand-in: duel matching over the websocket (ranked and friendly duels, the online arena, raid bosses),
// the duel ladder and the online arena.
// duel.match answers {registration, endpoint}; for a ranked duel it keeps the army brought as the player's defence and,
// unless the mode is online only, adds {enemy, timeout}: the ladder's player of the nearest rating with a defence, whom
// the client fights offline when no one comes on the socket within timeout seconds.
// On the socket a client sends {c:"register", token}, gets {c:"registered"} and waits for a client of the same kind
// (same arena event, friendly duel or raid boss message); then each gets {c:"session", index, host, seed, friendly,
// player, enemy, army, campaignParams, complexity[, reward]}: player and enemy are the two profiles with the army each
// brought to duel.match. From there every message goes to the other client as it is; "end" is also answered with
// {c:"result", delta, prestigeDelta, status}, delta the rating a ranked duel brings, prestigeDelta the prestige of the
// online arena; a clan challenge's message keeps who won, a raid's whether the two won (battleWin). A raid's message
// tells its author (startingPlayer), its ally once one joins (connectingPlayer, battleStart till the end), whether it
// is a campaign battle the author asks help in (isStoryBattle) and its complexity. An author can't take up its own.
// A client that leaves the battle closes its socket with the surrender code and sends no "end": the other wins, as an
// "end" would record it, and duel.end, with which both then report the battle, answers the arena's prestigeDelta too.
// {c:"cancel"} while waiting is answered with {c:"cancel"}; a closed socket closes the other one. A challenge or raid
// whose author leaves before anyone took it up is withdrawn from the chat.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer
{
    class Ticket
    {
        public Account Account;
        public string Key;
        public JsonObject Session;
    }

    class Seat
    {
        public WebSocket Socket;
        public Ticket Ticket;
        public Seat Peer;
        public bool Over;
        public readonly SemaphoreSlim Sending = new SemaphoreSlim(1);
    }

    public partial class Server
    {
        // Matching modes as the game's DuelsMatchingMode numbers them.
        const int OnlineOnly = 0;
        // The close code of a client that leaves the battle (PvpBattleConfiguration.SurrenderCode).
        const int SurrenderCode = 4001;

        readonly Dictionary<string, Ticket> _tickets = new Dictionary<string, Ticket>();
        readonly Dictionary<string, Seat> _waiting = new Dictionary<string, Seat>();
        readonly List<Seat> _seats = new List<Seat>();
        // The prestige a battle ended by a surrender brought each of its two players, till their duel.end asks for it.
        readonly Dictionary<Account, int> _prestigeDeltas = new Dictionary<Account, int>();

        void AddDuelHandlers()
        {
            _handlers["duel.match"] = Match;
            _handlers["duel.end"] = r =>
            {
                var enemy = _accounts.FirstOrDefault(a => a.Id == r.Int("enemyId"));
                if (enemy == null || enemy == r.Account)
                    throw new Failure("invalid_duel");
                var win = r.Bool("win");
                var seat = _seats.FirstOrDefault(s => s.Ticket != null && s.Ticket.Account == r.Account && s.Peer != null);
                if (r.Bool("isOnline") && !win && seat != null)
                    Surrender(seat);
                var delta = r.Bool("ignoreRating") ? 0 : win ? ConfigInt("ratingWin") : -Math.Min(ConfigInt("ratingLoss"), r.Account.Rating);
                r.Account.Rating += delta;
                if (!r.Bool("isOnline"))
                {
                    var enemyDelta = win ? -Math.Min(ConfigInt("ratingLoss"), enemy.Rating) : ConfigInt("ratingWin");
                    enemy.Rating += enemyDelta;
                    enemy.Defenses.Add(new JsonObject { ["name"] = r.Account.Name, ["win"] = !win, ["delta"] = enemyDelta });
                }
                var result = new JsonObject { ["delta"] = delta };
                int prestigeDelta;
                if (_prestigeDeltas.Remove(r.Account, out prestigeDelta))
                    result["prestigeDelta"] = prestigeDelta;
                return result;
            };
            _handlers["duel.status"] = r =>
            {
                if (r.Account.Registration == Guest)
                    throw new Failure("not_in_ladder");
                var ranked = _accounts.Where(a => a.Registration != Guest).OrderByDescending(a => a.Rating).ToList();
                var ladder = new JsonArray();
                for (var i = 0; i < ranked.Count; ++i)
                    if (i < ConfigInt("ladderSize") || ranked[i] == r.Account)
                        ladder.Add(new JsonObject { ["name"] = ranked[i].Name, ["rank"] = i + 1, ["rating"] = ranked[i].Rating, ["isSelf"] = ranked[i] == r.Account });
                var enemies = new JsonArray();
                foreach (var enemy in ranked.Where(a => a != r.Account && a.Save != null).OrderBy(a => Math.Abs(a.Rating - r.Account.Rating)).Take(ConfigInt("enemiesCount")))
                    enemies.Add(Profile(enemy));
                var defenses = r.Account.Defenses.DeepClone();
                r.Account.Defenses.Clear();
                return new JsonObject
                {
                    ["showOnline"] = true,
                    ["goldFactor"] = Config("duelGoldFactor"),
                    ["arenaAvailable"] = Config("arenaAvailable"),
                    ["defenses"] = defenses,
                    ["ladder"] = ladder,
                    ["enemies"] = enemies,
                };
            };
            _handlers["duel.ladder"] = r => new JsonObject
            {
                ["isCluster"] = r.Bool("global"),
                ["days"] = Config("ladderDays"),
                ["maxCount"] = ConfigInt("ladderSize"),
                ["ladder"] = Top(r.Account, "rating", a => a.Rating),
                ["stars"] = Top(r.Account, "stars", StarsOf),
                ["army"] = Top(r.Account, "totalArmyStrength", a => a.Extra["totalArmyStrength"] == null ? 0 : (int)a.Extra["totalArmyStrength"]),
                ["prestige"] = Top(r.Account, "prestige", a => a.Prestige),
            };
            _handlers["arena"] = r =>
            {
                var days = ConfigInt("arenaDays");
                var round = (int)(DateTime.UtcNow - DateTime.UnixEpoch).TotalDays / days;
                var start = DateTime.UnixEpoch.AddDays(round * days);
                var data = Config("arena").AsObject();
                data["intervals"] = new JsonArray(new JsonArray(Time(start), Time(start.AddDays(days))));
                return new JsonObject
                {
                    ["utc"] = Time(DateTime.UtcNow),
                    ["data"] = data,
                    ["extra"] = new JsonObject { ["Id"] = round.ToString(), ["Prestige"] = r.Account.Prestige.ToString(), ["Factor"] = "1", ["ActiveTo"] = Time(start.AddDays(days)) },
                };
            };
            _handlers["raidboss.available"] = r => new JsonObject
            {
                ["canStartRaidbossBattle"] = DateTime.UtcNow >= r.Account.RaidbossAvailableUtc,
                ["currentTime"] = Time(DateTime.UtcNow),
                ["availableTime"] = Time(r.Account.RaidbossAvailableUtc),
            };
            _handlers["raidboss.battle"] = r =>
            {
                var battle = new JsonObject
                {
                    ["data"] = new JsonObject { ["army"] = _config["raidbossArmies"][Math.Max(0, r.Int("complexity"))].DeepClone() },
                    ["goldFactor"] = Config("raidbossGoldFactor"),
                };
                if (!r.Bool("connected") && DateTime.UtcNow < r.Account.RaidbossAvailableUtc)
                {
                    battle["currentTime"] = Time(DateTime.UtcNow);
                    battle["availableTime"] = Time(r.Account.RaidbossAvailableUtc);
                    throw new Failure("cant_create", battle);
                }
                return battle;
            };
        }

        JsonArray Top(Account self, string field, Func<Account, int> value)
        {
            var top = new JsonArray();
            foreach (var account in _accounts.Where(a => a.Registration != Guest).OrderByDescending(value).Take(ConfigInt("ladderSize")))
            {
                var clan = account.ClanId == 0 ? null : _clans[account.ClanId];
                top.Add(new JsonObject
                {
                    ["id"] = account.Id,
                    ["name"] = account.Name,
                    [field] = value(account),
                    ["clanId"] = account.ClanId,
                    ["clanName"] = clan == null ? null : clan.Name,
                    ["locale"] = clan == null ? null : clan.Language,
                    ["isSelf"] = account == self,
                });
            }
            return top;
        }

        JsonObject Match(Request r)
        {
            var account = r.Account;
            var duelId = r.Long("clanDuelId");
            var session = new JsonObject
            {
                ["player"] = r.Json("player"),
                ["friendly"] = r.Bool("friendly"),
                ["army"] = r.Json("army"),
                ["campaignParams"] = r.Json("campaignParams"),
                ["complexity"] = r.Int("complexity", -1),
            };
            string key;
            if (r.Bool("friendly") || r.Bool("raidboss"))
            {
                var type = r.Bool("raidboss") ? RaidbossMessage : DuelMessage;
                var clan = OwnClan(account);
                if (duelId == 0)
                {
                    if (type == RaidbossMessage)
                    {
                        if (DateTime.UtcNow < account.RaidbossAvailableUtc)
                            throw new Failure("cant_create");
                        account.RaidbossAvailableUtc = DateTime.UtcNow.AddSeconds(ConfigInt("raidbossCooldownSeconds"));
                        session["reward"] = Config("raidbossReward");
                    }
                    var data = new JsonObject { ["authorRank"] = account.Rating, ["isOver"] = false };
                    if (type == RaidbossMessage)
                    {
                        // A raid on a boss, or a campaign battle the author asks help in (campaignParams).
                        var level = account.Extra["level"] ?? (account.Save == null ? null : account.Save["level"]);
                        data["level"] = level == null ? "1" : level.ToString();
                        data["complexity"] = session["complexity"].DeepClone();
                        data["isStoryBattle"] = session["campaignParams"] != null;
                        data["startingPlayer"] = account.Name;
                        data["battleStart"] = false;
                        data["army"] = session["army"] == null ? null : session["army"].DeepClone();
                        data["campaignParams"] = session["campaignParams"] == null ? null : session["campaignParams"].DeepClone();
                    }
                    duelId = Post(clan, account, type, data).Id;
                }
                else
                {
                    var message = clan.Messages.FirstOrDefault(m => m.Id == duelId && m.Type == type);
                    if (message == null || (bool)message.Data["isOver"] || (bool?)message.Data["battleStart"] == true || message.Author == account.Id)
                        throw new Failure("not_found");
                    if (type == DuelMessage)
                    {
                        message.Data["isOver"] = true;
                        message.Data["enemy"] = account.Name;
                    }
                    else
                    {
                        message.Data["battleStart"] = true;
                        message.Data["connectingPlayer"] = account.Name;
                        session["reward"] = Config("raidbossReward");
                        session["campaignParams"] = message.Data["campaignParams"] == null ? null : message.Data["campaignParams"].DeepClone();
                    }
                }
                key = type + ":" + duelId;
            }
            else
                key = r.Get("eventId") != null ? "arena:" + r.Get("eventId") : "duel";
            var token = NewToken();
            _tickets[token] = new Ticket { Account = account, Key = key, Session = session };
            var reply = new JsonObject
            {
                ["registration"] = token,
                ["endpoint"] = "ws://127.0.0.1:" + Port + "/ws",
                ["wait"] = 0,
            };
            if (key != "duel")
                return reply;
            // A ranked duel: the army brought stays the player's defence; the ladder's player of the nearest rating
            // with a defence is the enemy the client fights offline when nobody comes on the socket in the mode's time.
            account.Army = session["player"] == null ? null : session["player"].DeepClone().AsObject();
            var mode = r.Int("mode");
            var enemy = _accounts.Where(a => a != account && a.Army != null && a.Registration != Guest)
                .OrderBy(a => Math.Abs(a.Rating - account.Rating)).FirstOrDefault();
            if (enemy != null && mode != OnlineOnly)
            {
                reply["enemy"] = Fighter(enemy, enemy.Army);
                reply["timeout"] = _config["duelWaitSeconds"][mode].DeepClone();
            }
            return reply;
        }

        async Task Relay(WebSocket socket)
        {
            var seat = new Seat { Socket = socket };
            lock (_lock)
                _seats.Add(seat);
            var buffer = new byte[64 * 1024];
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    var text = new StringBuilder();
                    WebSocketReceiveResult received;
                    do
                    {
                        received = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        text.Append(Encoding.UTF8.GetString(buffer, 0, received.Count));
                    } while (!received.EndOfMessage);
                    if (received.MessageType == WebSocketMessageType.Close)
                        break;
                    var outgoing = new List<KeyValuePair<Seat, JsonObject>>();
                    lock (_lock)
                        Receive(seat, JsonNode.Parse(text.ToString()).AsObject(), outgoing);
                    foreach (var send in outgoing)
                        await Send(send.Key, send.Value);
                }
            }
            catch (Exception)
            {
            }
            Seat peer;
            lock (_lock)
            {
                if (socket.CloseStatus == (WebSocketCloseStatus)SurrenderCode)
                    Surrender(seat);
                Leave(seat);
                peer = seat.Peer;
            }
            await Close(seat, socket.CloseStatus ?? WebSocketCloseStatus.NormalClosure, socket.CloseStatusDescription);
            if (peer != null)
                await Close(peer, socket.CloseStatus ?? WebSocketCloseStatus.NormalClosure, socket.CloseStatusDescription);
        }

        void Receive(Seat seat, JsonObject message, List<KeyValuePair<Seat, JsonObject>> outgoing)
        {
            var command = (string)message["c"];
            Ticket ticket;
            if (seat.Peer != null)
            {
                outgoing.Add(new KeyValuePair<Seat, JsonObject>(seat.Peer, message));
                if (command == "end")
                {
                    seat.Over = true;
                    var won = (bool?)message["win"] == true;
                    var challenge = MessageOf(seat.Ticket);
                    if (challenge != null && challenge.Type == DuelMessage)
                        challenge.Data["win"] = challenge.Author == seat.Ticket.Account.Id ? won : !won;
                    else if (challenge != null)
                    {
                        challenge.Data["battleStart"] = false;
                        challenge.Data["isOver"] = true;
                        challenge.Data["battleWin"] = won;
                        challenge.Data["battleComplexity"] = challenge.Data["complexity"].DeepClone();
                    }
                    var delta = Rate(seat.Ticket, won);
                    var result = new JsonObject { ["c"] = "result", ["delta"] = delta, ["prestigeDelta"] = Prestige(seat.Ticket, won), ["status"] = Status(seat.Ticket.Account) };
                    outgoing.Add(new KeyValuePair<Seat, JsonObject>(seat, result));
                }
            }
            else if (command == "register" && seat.Ticket == null && _tickets.TryGetValue((string)message["token"] ?? "", out ticket))
            {
                _tickets.Remove((string)message["token"]);
                seat.Ticket = ticket;
                outgoing.Add(new KeyValuePair<Seat, JsonObject>(seat, new JsonObject { ["c"] = "registered" }));
                Seat other;
                if (!_waiting.TryGetValue(ticket.Key, out other) || other.Ticket.Account == ticket.Account)
                {
                    _waiting[ticket.Key] = seat;
                    return;
                }
                _waiting.Remove(ticket.Key);
                seat.Peer = other;
                other.Peer = seat;
                var seed = _random.Next();
                outgoing.Add(new KeyValuePair<Seat, JsonObject>(other, Session(other, seat, 0, seed)));
                outgoing.Add(new KeyValuePair<Seat, JsonObject>(seat, Session(seat, other, 1, seed)));
            }
            else if (command == "cancel" && seat.Ticket != null)
            {
                Leave(seat);
                outgoing.Add(new KeyValuePair<Seat, JsonObject>(seat, new JsonObject { ["c"] = "cancel" }));
            }
            else if (command == "timeout")
                Leave(seat);
            else if (seat.Ticket == null)
                outgoing.Add(new KeyValuePair<Seat, JsonObject>(seat, new JsonObject { ["c"] = "error" }));
        }

        // A player who leaves the battle (the surrender code on closing the socket, or its duel.end losing while the
        // socket is still open) loses it, and the one who stayed wins: recorded once, as an "end" records it. Neither
        // client sends an "end" then: both report the battle with duel.end, which answers the prestige counted here.
        void Surrender(Seat seat)
        {
            if (seat.Peer == null || seat.Over || seat.Peer.Over)
                return;
            seat.Over = seat.Peer.Over = true;
            var challenge = MessageOf(seat.Ticket);
            if (challenge != null && challenge.Type == DuelMessage)
                challenge.Data["win"] = challenge.Author != seat.Ticket.Account.Id;
            if (seat.Ticket.Key.StartsWith("arena:"))
            {
                _prestigeDeltas[seat.Ticket.Account] = Prestige(seat.Ticket, false);
                _prestigeDeltas[seat.Peer.Ticket.Account] = Prestige(seat.Peer.Ticket, true);
            }
        }

        JsonObject Session(Seat seat, Seat other, int index, int seed)
        {
            var session = seat.Ticket.Session.DeepClone().AsObject();
            session["player"] = Fighter(seat.Ticket);
            session["enemy"] = Fighter(other.Ticket);
            session["c"] = "session";
            session["index"] = index;
            session["host"] = index == 0;
            session["seed"] = seed;
            return session;
        }

        // A player as the other client sees them: the profile with the army, spells and mana they brought to the match.
        JsonObject Fighter(Ticket ticket)
        {
            return Fighter(ticket.Account, ticket.Session["player"] as JsonObject);
        }

        JsonObject Fighter(Account account, JsonObject army)
        {
            var fighter = Profile(account);
            if (army != null)
                foreach (var pair in army)
                    fighter[pair.Key] = pair.Value == null ? null : pair.Value.DeepClone();
            return fighter;
        }

        // The rating a ranked duel (or the online arena) brings its player at its end, as duel.end counts it.
        int Rate(Ticket ticket, bool win)
        {
            if (ticket.Key != "duel" && !ticket.Key.StartsWith("arena:"))
                return 0;
            var account = ticket.Account;
            var delta = win ? ConfigInt("ratingWin") : -Math.Min(ConfigInt("ratingLoss"), account.Rating);
            account.Rating += delta;
            return delta;
        }

        // The prestige an online arena battle brings its player at its end: prestigeWin for a win; a loss lowers it by
        // the arena's loweringFactor.
        int Prestige(Ticket ticket, bool win)
        {
            if (!ticket.Key.StartsWith("arena:"))
                return 0;
            var account = ticket.Account;
            var delta = win ? ConfigInt("prestigeWin") : -Math.Min((int)_config["arena"]["prestige"]["loweringFactor"], account.Prestige);
            account.Prestige += delta;
            return delta;
        }

        // A seat leaving while it waits takes its ticket back; a challenge or raid its player posted and nobody took up
        // is withdrawn from the chat.
        void Leave(Seat seat)
        {
            Seat waiting;
            if (seat.Ticket != null && _waiting.TryGetValue(seat.Ticket.Key, out waiting) && waiting == seat)
            {
                _waiting.Remove(seat.Ticket.Key);
                var message = MessageOf(seat.Ticket);
                if (message != null && message.Author == seat.Ticket.Account.Id && !(bool)message.Data["isOver"])
                {
                    message.Data["isOver"] = true;
                    message.Data["isVisible"] = false;
                }
            }
            _seats.Remove(seat);
        }

        // The clan chat's challenge or raid message a ticket is for, or null.
        Message MessageOf(Ticket ticket)
        {
            var key = ticket.Key.Split(':');
            long id;
            if (key.Length != 2 || (key[0] != DuelMessage.ToString() && key[0] != RaidbossMessage.ToString()) || !long.TryParse(key[1], out id) || ticket.Account.ClanId == 0)
                return null;
            return _clans[ticket.Account.ClanId].Messages.FirstOrDefault(m => m.Id == id);
        }

        void DropSockets()
        {
            foreach (var seat in _seats)
                seat.Socket.Abort();
            _seats.Clear();
            _waiting.Clear();
        }

        static async Task Send(Seat seat, JsonObject message)
        {
            var bytes = Encoding.UTF8.GetBytes(message.ToJsonString());
            await seat.Sending.WaitAsync();
            try
            {
                if (seat.Socket.State == WebSocketState.Open)
                    await seat.Socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (WebSocketException)
            {
            }
            finally
            {
                seat.Sending.Release();
            }
        }

        static async Task Close(Seat seat, WebSocketCloseStatus status, string description)
        {
            await seat.Sending.WaitAsync();
            try
            {
                if (seat.Socket.State == WebSocketState.Open || seat.Socket.State == WebSocketState.CloseReceived)
                    await seat.Socket.CloseAsync(status, description, CancellationToken.None);
            }
            catch (WebSocketException)
            {
            }
            finally
            {
                seat.Sending.Release();
            }
        }
    }
}
