/*
 * A dungeon variant whose enemy faction rotates over time. Configure restores the current faction
 * and its end time from the "eventData" object in the config, or rolls new ones when they are
 * missing or expired. Firing after the end time rolls again. Every battle start also rolls a new
 * faction via UpdateDataEvent, which writes the faction name and end time back into config. The
 * popup receives both the faction data and this event.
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
    public class FactionDungeonEvent : DungeonEvent
    {
        [NonSerialized]
        public FactionDungeonData factionData;

        public FactionDungeonBattleStartPopup battleStartPopupPrototype;

        [NonSerialized]
        public CreatureFaction currentFaction;

        [NonSerialized]
        public DateTime endTime;

        [NonSerialized]
        public CreatureFaction startBattleFaction;

        protected override void Awake()
        {
            base.Awake();
            if (!String.IsNullOrEmpty(this.campaignId) &&
                !String.IsNullOrEmpty(this.dungeonId))
            {
                this.factionData = FactionDungeonData.FromData(this.campaignId,
                    this.dungeonId);
            }
        }

        public override AdventureBattleInfo GetAdventureBattleInfo()
        {
            return new AdventureBattleInfo { battleId = dungeonId, campaignId = campaignId, type = AdventureBattleType.FactionDungeon };
        }

        public override void Configure(JObject config)
        {
            base.Configure(config);
            var eventData = config.EnsureObject("eventData");
            var curFaction = eventData.String("currentFaction");
            var time = eventData.DateTime("endTime");

            // An empty stored faction or a passed end time triggers a new roll. For example, with
            // durationMinutes 60, a faction rolled at 14:00 expires at 15:00, so loading at 15:05
            // rolls again.
            if (String.IsNullOrEmpty(curFaction) || DateTime.Now > time)
            {
                this.currentFaction =
                    factionData.GetRandomFaction(CreatureFaction.Unknown);
                this.endTime = DateTime.Now + TimeSpan.FromMinutes(this.factionData.durationMinutes);
                // UpdateDataEvent rolls the faction and end time itself and writes both into
                // eventData.
                UpdateDataEvent(eventData);
            }
            else
            {
                // The stored name must match a CreatureFaction member; Enum.Parse throws on an
                // unknown name.
                this.currentFaction =
                    (CreatureFaction)Enum.Parse(typeof(CreatureFaction), curFaction);
                this.endTime = time;
            }
        }

        protected override IEnumerator FireUnlocked()
        {
            // Rotates an expired faction before building the popup so the player sees the current
            // one.
            if (DateTime.Now > this.endTime)
            {
                UpdateDataEvent(null);
            }

            EnsureBattleConfig();
            battleConfig.nodeName = this.node.name;
            battleConfig.eventName = this.name;
            var battlePopup =
                (FactionDungeonBattleStartPopup)FactionDungeonBattleStartPopup.Spawn(
                    battleStartPopupPrototype);
            battlePopup.battleConfig = battleConfig;
            battlePopup.onBeforeStartBattle = this.OnBattleStart;
            battlePopup.data = this.factionData;
            battlePopup.factionEvent = this;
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
            return "battle.factionDungeon.cooldown";
        }

        public void UpdateDataEvent(JObject config)
        {
            if (config == null)
            {
                // With no object given, the values are written into this event's own config under
                // "eventData".
                config = this.configW.EnsureObject("eventData");
            }

            this.currentFaction =
                factionData.GetRandomFaction(CreatureFaction.Unknown);
            this.endTime = DateTime.Now + TimeSpan.FromMinutes(this.factionData.durationMinutes);
            // The faction is stored by enum name so Configure can parse it back.
            config["currentFaction"] = this.currentFaction.ToString();
            config["endTime"] = this.endTime;
        }

        protected override void OnBattleStart()
        {
            base.OnBattleStart();
            // Runs after the base clears battleConfig, so each battle start rolls a new faction
            // and restarts the timer.
            UpdateDataEvent(null);
        }

        bool EnsureBattleConfig()
        {
            var make = battleConfig == null;
            if (make && dungeonData != null)
            {
                battleConfig = new FactionDungeonBattleConfiguration(dungeonData, this, this._enemyArmy);
            }
            return battleConfig != null;
        }
    }
}
