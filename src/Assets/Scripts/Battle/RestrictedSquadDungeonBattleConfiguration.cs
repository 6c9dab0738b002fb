/*
 * Dungeon battle configuration that keeps the base class's player army but blocks slot indices the
 * restricted-squad data marks unavailable. Results and logging follow the random dungeon variant:
 * gold from its own bonus coefficient, a platform log on a win, a world-map notification with
 * round count and outcome, start and end action logs, and post-battle flags on the current player.
 */
using System.Collections.Generic;
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
    public class RestrictedSquadDungeonBattleConfiguration : DungeonBattleConfiguration
    {
        private RestrictedSquadDungeonData _restrictedSquadDungeonData;
        public RestrictedSquadDungeonBattleConfiguration (DungeonData data, RestrictedSquadDungeonEvent ev, List<BattleSlotConfiguration> savedEnemy) :
            base (data, ev, savedEnemy)
        {
            _restrictedSquadDungeonData = ev.restricteSquadData;
        }

        public override bool GetPlayerSlot(int index, out BattleSlotConfiguration slot)
        {
            // A slot counts only if the base class supplies it and the restricted data allows its
            // index; when it is rejected here, slot still holds the base value while the result is
            // false.
            bool isSucceful = base.GetPlayerSlot(index, out slot);

            if (!isSucceful)
                return isSucceful;

            if (!_restrictedSquadDungeonData.IsAvailableSlot(index))
                return false;
                
            return isSucceful;
        }

        public override void ConfigureBattleResult(BattleScene scene)
        {
            // Gold uses the restricted-squad data's own bonus coefficient rather than a shared
            // one.
            BattleConfiguration.ConfigureBattleResultBase(scene, _restrictedSquadDungeonData.coeffBonusGold, 1);
            if (BattleResult.win)
            {
                GlobalSingleton<PlatformExtrasManager>.current.LogWinDungeon(_campaign, _battle);
            }

            if (SingletonBehaviour<BattleScene>.current != null && !string.IsNullOrEmpty(nodeName) && !string.IsNullOrEmpty(eventName))
            {
                string node = nodeName;
                string event_ = eventName;
                LitJson.JObject parameters = new LitJson.JObject(2);
                parameters.Add("countRound", SingletonBehaviour<BattleScene>.current.currentRound);
                parameters.Add("win", BattleResult.win);
                WorldMap.NotifyEvent(node, event_, parameters);
            }
        }

        public override void BattleStart(BattleScene scene)
        {
            LitJson.JObject parameters = new LitJson.JObject(4);
            parameters.Add("campaign", _campaign);
            parameters.Add("dungeon", _battle);
            parameters.Add("army", GetPlayerArmyLog());
            parameters.Add("enemyArmy", GetEnemyArmyLog());
            Core.Player.current.LogAction("battle.restrictedSquad_dungeon.start", parameters);
        }

        public override void BattleEnd(BattleScene scene, bool win)
        {
            LitJson.JObject parameters = new LitJson.JObject();
            parameters.Add("campaign", _campaign);
            parameters.Add("dungeon", _battle);
            FillBattleEndLog(scene, parameters);
            Core.Player.current.LogAction("battle.restrictedSquad_dungeon.end", parameters);

            // Sets post-battle flags on the current player: a node check is requested and the
            // outcome stored.
            Core.Player.current.needCheckNode = true;
            Core.Player.current.lastBattleWin = win;
        }
    }
}
