/*
 * Reads the duels ladder, defense history and enemy list from server JSON, builds the player's
 * army description for matchmaking, and runs the matchmaking session that yields either an offline
 * enemy or a live battle configuration. DuelsMatching.Connect starts a coroutine that first asks
 * Remote for a match, then, if the reply names a WebSocket endpoint and token, connects, registers
 * and waits for a "session" message. Callers poll IsCompleted, IsSuccess and State, then take the
 * result once through BuildConfiguration or read OfflineEnemy. Cancel and Dispose may be called at
 * any time and are picked up by the running coroutine.
 */
namespace BravelandOnline.Core
{
    using System;
    using UnityEngine;
    using LitJson;
    using RalteNex;

    public class DuelsConfiguration
    {
        /// <summary>
        /// Stays null when the JSON has no "ladder" array or it is empty; the same holds for
        /// defenses and enemies.
        /// </summary>
        public DuelsLadderEntry[] ladder;
        public DuelsDefense[] defenses;
        public DuelsEnemy[] enemies;

        public DuelsConfiguration(JObject json)
        {
            var defenses = ((JValue)json).Array("defenses");
            if (defenses != null && defenses.Count > 0)
            {
                this.defenses = new DuelsDefense[defenses.Count];
                for (var i = 0; i < defenses.Count; i++)
                {
                    var defense = defenses[i];
                    // Fields are written straight onto the array element, so each entry starts
                    // from default values and only these three keys are filled.
                    this.defenses[i].win = defense.Bool("win");
                    var name = defense.String("name");
                    if (PPText.IsNullOrWhiteSpace(name))
                        name = Localization.GetMessage("DuelsConfiguration.UnknownEnemy");
                    this.defenses[i].name = name;
                    this.defenses[i].rankDelta = defense.Int("delta");
                }
            }

            var ladder = ((JValue)json).Array("ladder");
            if (ladder != null && ladder.Count > 0)
            {
                this.ladder = new DuelsLadderEntry[ladder.Count];
                for (var i = 0; i < ladder.Count; i++)
                {
                    var entry = ladder[i];
                    this.ladder[i].isSelf = entry.Bool("isSelf");
                    var name = entry.String("name");
                    if (PPText.IsNullOrWhiteSpace(name))
                        name = this.ladder[i].isSelf ? Localization.GetMessage("Common.You") : Localization.GetMessage("DuelsConfiguration.UnknownEnemy");
                    this.ladder[i].name = name;
                    this.ladder[i].rank = entry.Int("rank");
                    this.ladder[i].rating = entry.Int("rating");
                }
            }

            var enemies = ((JValue)json).Array("enemies");
            if (enemies != null && enemies.Count > 0)
            {
                this.enemies = new DuelsEnemy[enemies.Count];
                // n counts only enemies that DuelsEnemy.Read accepted, so skipped entries leave no
                // null gaps; for example 4 entries with one unreadable give n = 3 and the array is
                // cut to 3.
                var n = 0;
                for (var i = 0; i < enemies.Count; i++)
                {
                    var enemy = DuelsEnemy.Read(enemies[i], true);
                    if (enemy == null)
                        continue;
                    this.enemies[n] = enemy;
                    n++;
                }
                if (n < enemies.Count)
                    Array.Resize(ref this.enemies, n);
                // Sorted by ascending rating, so the lowest-rated enemy comes first.
                Array.Sort(this.enemies, (a, b) => a.rating.CompareTo(b.rating));
            }
        }

        /// <summary>
        /// A preset counts as empty when none of its 5 battle slots holds a creature.
        /// </summary>
        public static bool IsEmptyPreset(int preset)
        {
            for (int i = 0; i < 5; i++)
            {
                BattleSlotConfiguration slot;
                if (BattleConfiguration.GetCurrentPlayerSlot(i, out slot, preset))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the army JSON sent for matching: faction, skin, spells, equipped items and, for
        /// PvP, the mana available in battle.
        /// </summary>
        public static JValue MakePlayerArmyJson(int preset = -1, bool forPvp = false, bool friendlyPvp = false)
        {
            JObject json = new JObject();
            json["version"] = 27;

            // An empty preset other than the current one is replaced by -1, and if that is empty
            // too the first non-empty preset among 0 to 9 is used; for example preset 3 empty with
            // current preset 1 becomes -1, and if -1 is also empty while preset 2 has creatures,
            // preset 2 is sent. If every preset is empty the value is kept and the army holds only
            // nulls.
            if (preset != Player.current.currentPreset && IsEmptyPreset(preset))
                preset = -1;
            if (IsEmptyPreset(preset))
            {
                for (int i = 0; i < 10; i++)
                {
                    if (!IsEmptyPreset(i))
                    {
                        preset = i;
                        break;
                    }
                }
            }

            if (forPvp)
            {
                // Mana is capped by the rune maximum, so 120 runes with a maximum of 100 sends
                // 100; friendly battles always send the full maximum.
                int mana = Mathf.Min(Player.current.runes, Player.current.GetMaxRunes());
                if (friendlyPvp)
                    mana = Player.current.GetMaxRunes();
                json["mana"] = mana;
            }

            // Empty slots are added as null so every slot keeps its position in the 5-entry array.
            var army = new JArray(5);
            for (int i = 0; i < 5; i++)
            {
                BattleSlotConfiguration slot;
                if (!BattleConfiguration.GetCurrentPlayerSlot(i, out slot, preset))
                {
                    army.Add((JValue)null);
                    continue;
                }
                army.Add(new JObject(2)
                {
                    { "id", slot.creature.className },
                    { "count", slot.count }
                });
            }
            json["army"] = army;

            var faction = Player.current.currentFaction;
            if (faction != null)
            {
                json["faction"] = faction.faction.ToString();
                json["currentSkin"] = faction.currentSkinId;

                var spells = Player.current.spells;
                var spellsCollection = new JObject();
                for (int i = 0; i < spells.Count; i++)
                {
                    var spell = spells[i];
                    // Only spells the current faction's table allows are sent, each keyed by name
                    // with its level.
                    if (!Tables.Factions[(int)faction.faction].HasSpells(spell.name))
                        continue;
                    spellsCollection[spell.name] = spell.level;
                }
                json["spells"] = spellsCollection;
            }

            var items = new JArray();
            // Walks the first 6 item slots and skips slots with no equipped item or item
            // definition.
            for (int i = 0; i < 6; i++)
            {
                var item = Player.current.GetEquippedItem(Tables.ItemSlots[i]);
                if (item == null || item.item == null)
                    continue;
                items.Add(new JObject(1)
                    {
                        { "name", item.item.className },
                        { "level", item.level },
                        { "amount", item.amount }
                    });
            }
            json["equippedItems"] = items;

            return json;
        }
    }

    /// <summary>
    /// Runs one matchmaking attempt as a coroutine and owns its WebSocket connection until a battle
    /// configuration takes it over.
    /// </summary>
    public class DuelsMatching : IDisposable
    {
        WebSocketConnection _connection;
        string _endpoint;
        string _registration;
        bool _useNativeWebSockets;
        WebSocketEvent _event;
        JValue _message;
        PvpBattleConfiguration _pvpConfig;
        float _timeout;
        bool _trimLeadership;
        /// <summary>
        /// Once Canceled or Disposed, the State setter ignores later writes, so the coroutine
        /// cannot overwrite those states.
        /// </summary>
        DuelsMatchingState _state;
        int? _eventId;
        long? _clanDuelId;
        bool _friendlyPvp;
        /// <summary>
        /// Holds the unscaled time at which a requested cancel stops waiting on its own, 15 seconds
        /// after Cancel was called; null means no cancel was asked for.
        /// </summary>
        float? _cancel;
        string[] _army;
        JObject _campaignParams;
        bool _isHelpCampaign;
        BossComplexity _bossComplexity;

        /// <summary>
        /// General entry point for ladder, event, clan or friendly duels; the other two
        /// constructors cover raid boss battles with a set complexity and help-campaign battles
        /// with extra parameters.
        /// </summary>
        public DuelsMatching(bool trimLeadership, int? eventId = null, long? duelId = null, bool isRaidbossDuel = false, string[] army = null, bool friendlyPvp = false)
        {
            _trimLeadership = trimLeadership;
            _eventId = eventId;
            _clanDuelId = duelId;
            _isRaidbossDuel = isRaidbossDuel;
            _friendlyPvp = friendlyPvp;
            _army = army;
            _campaignParams = null;
            _isHelpCampaign = false;
            _bossComplexity = BossComplexity.Unknown;
        }

        public DuelsMatching(long? duelId, string[] army, BossComplexity complexity)
        {
            _trimLeadership = true;
            _eventId = null;
            _clanDuelId = duelId;
            _isRaidbossDuel = true;
            _friendlyPvp = false;
            _army = army;
            _campaignParams = null;
            _isHelpCampaign = false;
            _bossComplexity = complexity;
        }

        public DuelsMatching(long? duelId, string[] army, JObject campaignParams, bool trim)
        {
            _trimLeadership = trim;
            _eventId = null;
            _clanDuelId = duelId;
            _isRaidbossDuel = true;
            _isHelpCampaign = true;
            _friendlyPvp = false;
            _army = army;
            _campaignParams = campaignParams;
            _bossComplexity = BossComplexity.Unknown;
        }

        public bool _isRaidbossDuel { get; private set; }
        public bool IsCompleted { get; private set; }
        public bool IsSuccess { get; private set; }

        public DuelsMatchingState State
        {
            get { return _state; }
            set
            {
                if (_state == DuelsMatchingState.Canceled || _state == DuelsMatchingState.Disposed)
                    return;
                _state = value;
            }
        }

        public DuelsEnemy OfflineEnemy { get; private set; }

        /// <summary>
        /// Hands over the battle configuration once and clears the field, so a second call returns
        /// null and Dispose no longer disposes a configuration the caller now owns.
        /// </summary>
        public PvpBattleConfiguration BuildConfiguration()
        {
            if (_pvpConfig != null)
            {
                PvpBattleConfiguration config = _pvpConfig;
                _pvpConfig = null;
                return config;
            }
            return null;
        }

        public void Connect()
        {
            // Runs on the player's host behaviour, so the attempt continues across frames until
            // Work sets IsCompleted.
            Player.current.hostBehaviour.StartCoroutine(Work());
        }

        public void Cancel()
        {
            // Only the first cancel counts. The server is told only while registering or waiting;
            // in earlier states the coroutine notices _cancel at its next check.
            if (_cancel.HasValue || State == DuelsMatchingState.Disposed)
                return;
            _cancel = Time.unscaledTime + 15f;
            if (State == DuelsMatchingState.Registering || State == DuelsMatchingState.Waiting)
            {
                if (_connection != null)
                    _connection.Send(new JObject(1) { { "c", "cancel" } }, 0);
            }
        }

        public void Dispose()
        {
            if (_pvpConfig != null)
                _pvpConfig.Dispose();
            if (_connection != null)
                _connection.Dispose();
            State = DuelsMatchingState.Disposed;
            IsCompleted = true;
        }

        System.Collections.IEnumerator Work()
        {
            State = DuelsMatchingState.RequestingDuels;

            float waitTime;
            using (var r = Remote.current.MatchDuel(Player.current.duelSettings.matchMode, _eventId, _clanDuelId, _isRaidbossDuel, _army, _friendlyPvp, _campaignParams, _bossComplexity))
            {
                while (r.status == RemoteRequestStatus.Working)
                    yield return null;
                // The enemy is looked for in the error's extra data first, then in the result, so
                // an offline enemy can be known even when the request fails.
                var enemy = r.error == null ? null : ((JValue)r.error.extra).Value("enemy");
                if (enemy == null)
                    enemy = ((JValue)r.result).Value("enemy");
                if (enemy != null)
                    OfflineEnemy = DuelsEnemy.Read(enemy, true);

                if (r.status == RemoteRequestStatus.Error)
                {
                    IsSuccess = false;
                    IsCompleted = true;
                    yield break;
                }

                _registration = ((JValue)r.result).String("registration");
                _endpoint = ((JValue)r.result).String("endpoint");
                // Without a "timeout" key the live wait is limited only by cancel or the
                // connection itself.
                _timeout = ((JValue)r.result).Float("timeout", Single.MaxValue);
                _useNativeWebSockets = ((JValue)r.result).Bool("useNativeWebSockets");
                waitTime = ((JValue)r.result).Float("wait");
            }

            // A reply without endpoint or registration token means no live opponent: after the
            // server's "wait" seconds the attempt ends as Offline and counts as a success, unless
            // it was cancelled or disposed meanwhile.
            if (String.IsNullOrEmpty(_endpoint) || String.IsNullOrEmpty(_registration))
            {
                while (waitTime > 0f && _cancel == null && State != DuelsMatchingState.Disposed)
                {
                    yield return null;
                    waitTime -= Time.unscaledDeltaTime;
                }
                if (State == DuelsMatchingState.Disposed)
                    yield break;
                if (_cancel != null)
                {
                    State = DuelsMatchingState.Canceled;
                    IsSuccess = false;
                    IsCompleted = true;
                    yield break;
                }
                State = DuelsMatchingState.Offline;
                IsSuccess = true;
                IsCompleted = true;
                yield break;
            }

            if (_connection == null)
                _connection = new WebSocketAndroidConnection(_endpoint);
            State = DuelsMatchingState.Connecting;
            yield return _connection.Connect();

            if (!Check(WebSocketEventType.Open))
                yield break;

            // Connecting may have been replaced by Canceled or Disposed while the connect yielded;
            // the coroutine then stops without changing the result.
            if (State != DuelsMatchingState.Connecting)
                yield break;
            if (_cancel != null)
            {
                State = DuelsMatchingState.Canceled;
                IsSuccess = false;
                IsCompleted = true;
                yield break;
            }

            State = DuelsMatchingState.Registering;

            // In dev PvP mode the register message also carries a devMode flag; otherwise the two
            // messages match.
            if(DevToolsScreen.devPvpModeEnabled)
            yield return _connection.Send(new JObject(3)
            {
                { "c", "register" },
                { "token", _registration },
                { "devMode", true },
                { "trimLeadership", _trimLeadership }
            }, 0);
            else
            yield return _connection.Send(new JObject(2)
            {
                { "c", "register" },
                { "token", _registration },
                { "trimLeadership", _trimLeadership }
            }, 0);

            if (!Check(WebSocketEventType.Message))
                yield break;
            // The first message after registering must be "registered"; anything else ends the
            // attempt as a failure.
            if (_message.String("c") != "registered")
            {
                IsSuccess = false;
                IsCompleted = true;
                _connection.Disconnect(1000, String.Empty);
                yield break;
            }
            State = DuelsMatchingState.Waiting;

            float timeLeft = _timeout;
            var canceled = false;
            bool wait;
            // Waits while the connection keeps waiting, time is left and the cancel grace period
            // has not passed. After Cancel, the loop keeps waiting up to 15 seconds so the
            // server's reply to the cancel message can still arrive and be handled below.
            while ((wait = _connection.keepWaiting) && timeLeft > 0f && !(canceled = _cancel != null && Time.unscaledTime > _cancel.Value))
            {
                yield return null;
                timeLeft -= Time.unscaledDeltaTime;
            }

            // If the connection was still waiting, the loop ended by timeout or by the cancel
            // grace period, and only a timeout is reported to the server.
            if(wait)
            {
                State = canceled ? DuelsMatchingState.Canceled : DuelsMatchingState.Timeout;
                IsSuccess = false;
                IsCompleted = true;
                if(_connection != null && State == DuelsMatchingState.Timeout)
                    _connection.Send(new JObject(1)
                    {
                        { "c", "timeout" },
                    }, 0);
                _connection.Disconnect(1000, String.Empty);
                yield break;
            }

            if (!Check(WebSocketEventType.Message))
                yield break;

            var msg = _message.String("c");
            // Anything but "session" fails; a server "cancel" reply additionally marks the attempt
            // Canceled, which is how a cancel confirmed in time ends.
            if (msg != "session")
            {
                if (msg == "cancel")
                    State = DuelsMatchingState.Canceled;
                IsSuccess = false;
                IsCompleted = true;
                _connection.Disconnect(1000, String.Empty);
                yield break;
            }

            // The battle kind is chosen with help campaign first, then raid boss, then ordinary
            // PvP.
            if (_isHelpCampaign)
                _pvpConfig = HelpCampaignBattleConfiguration.CreateConfiguration(_connection, _message);
            else if (_isRaidbossDuel)
                _pvpConfig = RaidbossBattleConfiguration.CreateConfiguration(_connection, _message);
            else
                _pvpConfig = PvpBattleConfiguration.CreateConfiguration(_connection, _message);
            // The connection now belongs to the battle configuration, so clearing it keeps Dispose
            // from closing it.
            _connection = null;

            IsSuccess = true;
            IsCompleted = true;
        }

        /// <summary>
        /// Takes the next event and requires it to have the given type; on a mismatch it closes the
        /// socket unless the event was already a close, and marks the attempt failed. A matching
        /// Message event is kept in _message for the caller to read.
        /// </summary>
        bool Check(WebSocketEventType type)
        {
            if (!_connection.GetEvent(out _event) || _event.type != type)
            {
                if (_event.type != WebSocketEventType.Close)
                    _connection.Disconnect(1000, String.Empty);
                _message = null;
                IsSuccess = false;
                IsCompleted = true;
                return false;
            }
            if (_event.type == WebSocketEventType.Message)
                _message = _event.jsonValue;
            return true;
        }
    }
}
