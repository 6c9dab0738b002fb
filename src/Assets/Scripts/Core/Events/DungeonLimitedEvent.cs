/*
 * A dungeon variant whose extra data comes from a map script. When data is missing, the
 * onConfigure script runs with this event before the popup is shown and before notification
 * processing, so the script can fill data first. A battle configuration is built only once data
 * exists. It is shown in a dedicated popup that also receives the data.
 */
using System;
using System.Collections;
using LitJson;
using RalteNex;
using UnityEngine;
using BravelandOnline.Core;

namespace BravelandOnline
{
    public class DungeonLimitedEvent : DungeonEvent
    {
        [WorldMapEvent(typeof(DungeonLimitedEvent))]
        public string onConfigure;

        public DungeonLimitedData data;

        public DungeonLimitedBattleStartPopup popupPrototype;

        protected override IEnumerator FireUnlocked()
        {
            // Runs the configure script only while data is null, so it executes at most until it
            // assigns data.
            if (data == null && !String.IsNullOrEmpty(this.onConfigure))
            {
                yield return this.node.map.script.StartCoroutine(this.onConfigure, this);
            }
				
            // This configuration is built only when none is cached and data is set. No
            // onBeforeStartBattle handler is attached here, so a configuration once built is
            // reused on later firings.
            EnsureBattleConfig();
            battleConfig.nodeName = this.node.name;
            battleConfig.eventName = this.name;
            var battlePopup = (DungeonLimitedBattleStartPopup)DungeonLimitedBattleStartPopup.Spawn(popupPrototype);
            battlePopup.battleConfig = battleConfig;
            battlePopup.data = this.data;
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
            log["dungeon"] = dungeonId;
            return "battle.dungeonLimited.cooldown";
        }

        protected override IEnumerator StartProcessNotification(JValue notification)
        {
            // Ensures data is configured before the base class applies the battle result.
            if (this.data== null && !String.IsNullOrEmpty(this.onConfigure))
            {
                yield return this.node.map.script.StartCoroutine(this.onConfigure, this);
            }
        }

        bool EnsureBattleConfig()
        {
            if (battleConfig == null && this.data != null)
            {
                battleConfig = new DungeonLimitedBattleConfiguration(dungeonData,this.data, this, this._enemyArmy);
            }
            return battleConfig != null;
        }
    }
}
