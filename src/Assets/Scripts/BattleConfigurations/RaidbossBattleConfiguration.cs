/*
 * Configures a three-player co-op raid: the local player and a remote ally face a CPU boss at
 * index 2. The constructor reads reward parameters with defaults and builds a weighted reward list
 * from the message's resources, filtered by player level. CreateBattlePlayer maps locations to
 * player indexes and builds the matching local, remote or CPU player. When the player or the ally
 * disconnects before the escape round, ShowOfflinePopup sets the low-reward flag.
 * ConfigureBattleResult then drops the gold factor to 1 and awards the smaller item count.
 */
using System.Collections.Generic;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;


namespace BravelandOnline
{
    public class RaidbossBattleConfiguration : PvpBattleConfiguration
    {
        private int _allyIndex;

        /// <summary>
        /// The three item counts are for a low-reward win, a normal win and a win with a blessing,
        /// defaulting to 1, 3 and 5.
        /// </summary>
        private int _raidbossResCountFailed;
        private int _raidbossResCountNormal;
        private int _raidbossResCountBlessing;
        /// <summary>
        /// A disconnect in an earlier round than this one, default 3, marks the reward as low.
        /// </summary>
        private int _escapeRound;
        private List<ItemResourcesConfigurationItem> _reward;

        public RaidbossBattleConfiguration(WebSocketConnection connection, JValue message)
            :
            base(connection, message)
        {
            var rewardParams = message.Object("reward").Object("params");
            var rewardResources = message.Object("reward").Object("resources");
            
            goldFactor = rewardParams.Float("raidbossBattleGoldFactor", 1f);
            _raidbossResCountFailed = rewardParams.Int("raidbossResCountFailed", 1);
            _raidbossResCountNormal = rewardParams.Int("raidbossResCountNormal", 3);
            _raidbossResCountBlessing = rewardParams.Int("raidbossResCountBlessing", 5);
            _escapeRound = rewardParams.Int("escapeRound", 3);
            _goldWin = rewardParams.Int("goldWin", 0);

            _reward = new List<ItemResourcesConfigurationItem>();
            if (rewardResources != null)
            {
                foreach (var pair in rewardResources)
                {
                    var itemWeight = pair.Value.Int("weight", 0);
                    var itemLevel = pair.Value.Int("level", 0);

                    // Resources above the player's level are skipped, and an id not found by the
                    // linear search through the item table is dropped silently.
                    if (itemLevel > Player.current.level)
                        continue;

                    for (int i = 0; i < Tables.ItemResources.Length; i++)
                    {
                        if (pair.Key == Tables.ItemResources[i].Id)
                        {
                            _reward.Add(new ItemResourcesConfigurationItem()
                            {
                                itemResourceIndex = i,
                                weight = itemWeight
                            });

                            break;
                        }
                    }
                }
            }

            scene = "arena_raidboss";

            // The index the base chose as the enemy becomes the ally before the enemy is fixed at
            // 2, so these two lines must keep this order.
            _allyIndex = _enemyIndex;
            _enemyIndex = 2;
            _isLowReward = false;
        }

        public int _goldWin { get; private set; }

        public bool _isLowReward { get; private set; }

        public IPlayerProvider ally
        {
            get { return _players[_allyIndex]; }
        }

        public int allyId
        {
            get { return _players[_allyIndex].id; }
        }

        public override bool coopOnly { get { return true; } }

        public static RaidbossBattleConfiguration CreateConfiguration(WebSocketConnection connection, JValue message)
        {
            return new RaidbossBattleConfiguration(connection, message);
        }

        public override BattlePlayerBase CreateBattlePlayer(PlayerLocation location, GameObject host)
        {
            if (location != PlayerLocation.Left && location != PlayerLocation.LeftBottom && location != PlayerLocation.Right)
                return null;

            // Left maps to 0, LeftBottom to 1 and Right to 2; any other location got null above.
            var index = location == PlayerLocation.Left ? 0 : location == PlayerLocation.LeftBottom ? 1 : 2;

            if (index == _playerIndex)
            {
                var player = host.AddComponent<PvpLocalBattlePlayer>();
                player.side = PlayerSide.Player;
                // Setup may return a message filter, which is kept so the connection's messages
                // reach this player.
                var filter = player.Setup(this, index, _players[index], _connection, _aiState);
                if (filter != null)
                    _messageFilters.Add(filter);
                return player;
            }

            if (index == _allyIndex)
            {
                var player = host.AddComponent<PvpRemoteBattlePlayer>();
                player.side = PlayerSide.Ally;
                var filter = player.Setup(this, index, _players[index], _players[index].id, _connection, _aiState);
                if (filter != null)
                    _messageFilters.Add(filter);

				BattleScene.current.ui.ConfigureDuelUI(PlayerLocation.Left);

                return player;
            }

            if (index == _enemyIndex)
            {
                var player = host.AddComponent<BattleCpuPlayer>();
                player.side = PlayerSide.Enemy;
                player.Setup(_players[index], _aiState);
                return player;
            }

            return null;
        }

        public override void AwakeBattleScene(BattleScene scene)
        {
            base.AwakeBattleScene(scene);
            ConfigurateEnemyIcon(_allyIndex, scene);

            scene.isRaidbossBattle = true;
        }

        protected override PvpBattleScriptBase CreateBattleScript(BattleScene scene)
        {
            return scene.gameObject.AddComponent<RaidbossPvpBattleScript>();
        }

        public override void ConfigureBattleResult(BattleScene scene)
        {
            // Gold factor is 0 for a cancelled battle with no-gold auto surrender; otherwise it is
            // goldFactor only when a script exists and the reward is not low, and 1 in any other
            // case.
            ConfigureBattleResultBase(
                scene,
                (BattleResult.winMode == BattleWinMode.CancelBattle && autoSurrenderNoGold) ? 0f : ((script && !_isLowReward) ? goldFactor : 1f),
                script ? script.xpFactor : 1f);

            if (BattleResult.win)
            {
                // With the defaults, a normal win by a blessed player draws 5 items and a
                // low-reward win draws 1.
                var slots = _isLowReward ? _raidbossResCountFailed : (Player.current.blessing.hasBlessing ? _raidbossResCountBlessing : _raidbossResCountNormal);
                BattleResult.itemResources = GetRewardItemResources(slots);
                BattleResult.goldPlus += _goldWin;
			}
        }


        public override bool GetAllySlot(int index, out BattleSlotConfiguration slot)
        {
            return GetSlot(ref _players[_allyIndex], index, out slot);
        }

        /// <summary>
        /// Each slot draws independently, so duplicates are possible; a -1 draw from an empty or
        /// all-zero list ends the loop early with a shorter list.
        /// </summary>
        private List<BravelandOnline.Core.ItemResource> GetRewardItemResources(int slots)
        {
            if (_reward == null)
                return null;

            List<BravelandOnline.Core.ItemResource> result = new List<Core.ItemResource>();
            for (int i = 0; i < slots; i++)
            {
                int itemIndex = GenerateLoot();

                if (itemIndex < 0)
                    break;

                result.Add(new BravelandOnline.Core.ItemResource(Tables.ItemResources[itemIndex].Id, 1));
            }

            return result;
        }

        public int GenerateLoot()
        {
            var items = _reward;
            int weight = 0;

            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].weight > 0)
                    weight += items[i].weight;
            }

            if (weight == 0)
                return -1;

            // Same weighted pick as ItemResourcesConfiguration.GenerateLoot: the roll is below the
            // total, and the first entry whose running sum exceeds it wins.
            int poof = UnityEngine.Random.Range(0, weight);
            int index = -1;

            weight = 0;

            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].weight == 0)
                    continue;

                weight += items[i].weight;
                index = i;

                if (poof < weight)
                    break;
            }


            if (index < 0)
                return -1;
            else
                return items[index].itemResourceIndex;
        }

        public override Popup ShowOfflinePopup()
        {
            if ((offlineModes & PvpBattleOfflineMode.LocalSurrender) != 0)
                return null;

            if (_showLocalDisconnect != null && _showLocalDisconnect.Value)
            {
                _showLocalDisconnect = false;

                if (autoSurrender) return AlertPopup.Create(Localization.GetMessage(autoSurrenderNoGold ? "PvpRemoteBattlePlayer.LostConnectionOfflineNoGold" : "PvpRemoteBattlePlayer.LostConnectionOffline"));

                // Reached only without auto surrender. With the escape round at 3, a disconnect in
                // round 2 gives the low reward and its message, while round 3 keeps the full
                // reward.
                _isLowReward = disconnectRound.Value < _escapeRound;

                return AlertPopup.Create(_isLowReward ? Localization.GetMessage("RaidbossBattleConfiguration.Disconnect") : Localization.GetMessage("PvpRemoteBattlePlayer.LostConnection"));
            }

            if (_showRemoteDisconnect != null && _showRemoteDisconnect.Value)
            {
                _showRemoteDisconnect = false;

                // Same rule for the ally's disconnect round; the chosen message tells the player
                // whether the reward was cut.
                _isLowReward = remoteDisconnectRound.Value < _escapeRound;
                return AlertPopup.Create(_isLowReward ? Localization.GetMessage("RaidbossBattleConfiguration.RetreatReward") : Localization.GetMessage("RaidbossBattleConfiguration.Retreat"));
            }

            return null;
        }
    }
}
