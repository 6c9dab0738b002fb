/*
 * A dungeon variant with restricted-squad data. Awake loads that data next to the base dungeon
 * data, and the popup receives it with the battle configuration. The configuration itself is built
 * from the base dungeon data and the cached enemy army. Starting a battle clears it through the
 * inherited OnBattleStart.
 */
using System;
using System.Collections;
using LitJson;
using RalteNex;
using UnityEngine;
using BravelandOnline.Core;
using BravelandOnline.Metadata;

namespace BravelandOnline
{
    public class RestrictedSquadDungeonEvent : DungeonEvent
    {
        public RestrictedSquadDungeonBattleStartPopup battleStartPopupPrototype;

        [NonSerialized]
        public RestrictedSquadDungeonData restricteSquadData;

        protected override void Awake()
        {
            base.Awake();
            if (!String.IsNullOrEmpty(this.campaignId) &&
                !String.IsNullOrEmpty(this.dungeonId))
            {
                this.restricteSquadData = RestrictedSquadDungeonData.FromData(this.campaignId,
                    this.dungeonId);
            }
        }

        public override AdventureBattleInfo GetAdventureBattleInfo()
        {
            return new AdventureBattleInfo { battleId = dungeonId, campaignId = campaignId, type = AdventureBattleType.RestrictedSquad };
        }

        public override string FillCooldownLog(JObject log)
        {
            log["campaign"] = campaignId;
            log["dungeon"] = dungeonId;
            return "battle.restritedSquad_dungeon.cooldown";
        }

        protected override IEnumerator FireUnlocked()
        {
            EnsureBattleConfig();
            battleConfig.nodeName = this.node.name;
            battleConfig.eventName = this.name;
            var battlePopup =
                (RestrictedSquadDungeonBattleStartPopup)RestrictedSquadDungeonBattleStartPopup.Spawn(
                    battleStartPopupPrototype);
            battlePopup.battleConfig = battleConfig;
            battlePopup.onBeforeStartBattle = this.OnBattleStart;
            // The popup gets the restricted-squad data, which stays null when the ids were empty
            // in Awake.
            battlePopup.data = this.restricteSquadData;
            battlePopup.onCancel = delegate
            {
                this.stopExecution = true;
                node.map.StepBack();
            };
            while (battlePopup)
            {
                yield return null;
            }
        }

        bool EnsureBattleConfig()
        {
            // Rebuilds only when no configuration is cached, so an existing one is reused until
            // OnBattleStart clears it.
            var make = battleConfig == null;
            if (make && dungeonData != null)
            {
                battleConfig = new RestrictedSquadDungeonBattleConfiguration(dungeonData, this, this._enemyArmy);
            }
            return battleConfig != null;
        }
    }
}
