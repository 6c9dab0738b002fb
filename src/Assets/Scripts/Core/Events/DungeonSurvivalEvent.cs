/*
 * A dungeon variant with survival rules. Awake loads survival data next to the base dungeon data,
 * and a configuration is built only when both exist. Building it also yields a total stack count
 * that the start popup displays. Starting a battle clears the configuration through the inherited
 * OnBattleStart, so the next firing rebuilds it and its count.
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
    public class DungeonSurvivalEvent : DungeonEvent
    {
        public DungeonSurvivalBattleStartPopup popupPrototype;

        [NonSerialized]
        public DungeonSurvivalData data;

        /// <summary>
        /// Set through the out parameter of the configuration constructor. When a cached
        /// configuration is reused, it keeps the value from that build.
        /// </summary>
        private int _totalCountStacks;

        protected override void Awake()
        {
            base.Awake();
            if (!String.IsNullOrEmpty(this.campaignId) &&
                !String.IsNullOrEmpty(this.dungeonId))
            {
                this.data = DungeonSurvivalData.FromData(this.campaignId,
                    this.dungeonId);
            }
        }

        public override AdventureBattleInfo GetAdventureBattleInfo()
        {
            return new AdventureBattleInfo { battleId = dungeonId, campaignId = campaignId, type = AdventureBattleType.Survival };
        }

        protected override IEnumerator FireUnlocked()
        {
            EnsureBattleConfig();
            battleConfig.nodeName = this.node.name;
            battleConfig.eventName = this.name;
            var battlePopup =
                (DungeonSurvivalBattleStartPopup)DungeonSurvivalBattleStartPopup.Spawn(popupPrototype);
            battlePopup.battleConfig = battleConfig;
            battlePopup.onBeforeStartBattle = this.OnBattleStart;
            // The popup count comes from the most recent configuration build.
            battlePopup.count = this._totalCountStacks;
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

        public override string FillCooldownLog(JObject log)
        {
            log["campaign"] = campaignId;
            // Logs the id under "dungeonSurvival" rather than the base "dungeon" key.
            log["dungeonSurvival"] = dungeonId;
            return "battle.dungeonSurvival.cooldown";
        }


        bool EnsureBattleConfig()
        {
            var make = battleConfig == null;
            // This check ignores the base auto-battle rebuild flag, so a configuration is rebuilt
            // only after OnBattleStart clears it.
            if (make && dungeonData != null && this.data != null)
            {
                battleConfig = new DungeonSurvivalBattleConfiguration(dungeonData, this, this.data,out _totalCountStacks, this._enemyArmy);
            }
            return battleConfig != null;
        }
    }
}
