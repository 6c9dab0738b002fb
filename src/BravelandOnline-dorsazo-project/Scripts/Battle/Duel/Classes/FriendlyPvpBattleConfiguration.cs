/*
 * Configures a friendly duel: it is logged as a clan duel, tasks are disabled, the friendly battle
 * script is used, and gold and XP rewards are zeroed. The location matching the local player index
 * gets a local player and the other gets a remote player on the same connection. Any message
 * filter returned by either setup is kept.
 */
using LitJson;
using UnityEngine;

namespace BravelandOnline {
    public class FriendlyPvpBattleConfiguration : PvpBattleConfiguration	{
        public FriendlyPvpBattleConfiguration(WebSocketConnection connection, JValue message)
            : base(connection, message) {}

        public override string playerLogId { get { return "clanDuel"; } }
        public override bool disableTasks { get { return true; } }

        protected override PvpBattleScriptBase CreateBattleScript(BattleScene scene) {
            return scene.gameObject.AddComponent<FriendlyPvpBattleScript>();
        }

        public override void ConfigureBattleResult(BattleScene scene) {
            BattleResult.goldPlus = 0;
            BattleResult.goldMinus = 0;
            BattleResult.xp = 0;
        }

        public override BattlePlayerBase CreateBattlePlayer(PlayerLocation location, GameObject host)
        {
            // Locations other than Left and Right get no player.
            if (location != PlayerLocation.Left && location != PlayerLocation.Right)
                return null;
            // Left maps to player index 0 and Right to 1, which selects the entry in _players.
            int index = location == PlayerLocation.Left ? 0 : 1;
            if (index == _playerIndex) {
                var player = host.AddComponent<FriendlyPvpLocalBattlePlayer>();
                player.side = PlayerSide.Player;
                var filter = player.Setup(this, index, _players[index], _connection, _aiState);
                if (filter != null)
                    _messageFilters.Add(filter);
                return player;
            }
            else {
                var player = host.AddComponent<PvpRemoteBattlePlayer>();
                player.side = PlayerSide.Enemy;
                var filter = player.Setup(this, index, _players[index], _players[index].id, _connection, _aiState);
                if (filter != null)
                    _messageFilters.Add(filter);
                // Only the remote side's location configures the duel UI.
                BattleScene.current.ui.ConfigureDuelUI(location);
                return player;
            }
        }
    }
}
