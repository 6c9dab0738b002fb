/*
 * Configures a battle in which the player fights with a prebuilt army from ChallengeHeroData,
 * while the base dungeon configuration supplies the enemy and the saved army. The constructor
 * builds the player slots and a formation from them, and GetPlayerSlot and the army log read slots
 * through that formation. Results scale gold by the hero data's coefficient and notify the world
 * map event with the round number and outcome. The player-side battle object receives the hero
 * data as its provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BravelandOnline.Core;
using LitJson;
using UnityEngine;
using PPTech;
using RalteNex;

namespace BravelandOnline
{
    public class ChallengeHeroBattleConfiguration : DungeonBattleConfiguration
    {
        /// <summary>
        /// Filled by CreateDungeonArmy; formationPlayer maps each board slot index to an index in
        /// this list.
        /// </summary>
        private List<BattleSlotConfiguration> slotsPlayer;
        private readonly Formation formationPlayer;
        private readonly float _coeffGold;
        private readonly string _portrait;
        private ChallengeHeroData _challengeHeroData;

        public ChallengeHeroBattleConfiguration(DungeonData dataEnemy, ChallengeHeroData data,
            ChallengeHeroEvent ev,
            List<BattleSlotConfiguration> savedArmy)
            : base(dataEnemy, ev, savedArmy)
        {
            // Must run before MakeFormation, which builds the formation from these slots.
            this.CreateDungeonArmy(data.dataPlayer, false, out slotsPlayer);
            this.formationPlayer = MakeFormation(slotsPlayer);
            _portrait = data.skinId;
            _coeffGold = data.coeffGold;
            _challengeHeroData = data;
        }

        public override bool GetPlayerSlot(int slotIndex, out BattleSlotConfiguration slot)
        {
            // Formation entries outside the list, including negative ones, give an empty slot.
            int index = this.formationPlayer[slotIndex];
            if (index >= 0 && index < this.slotsPlayer.Count)
            {
                slot = this.slotsPlayer[index];
                // The slot is copied from the list even when the result is false, so callers
                // should check the return value.
                return (UnityEngine.Object)slot.creature != (UnityEngine.Object)null && slot.count > 0;
            }
            slot = new BattleSlotConfiguration();
            return false;
        }

        public override void ConfigureBattleResult(BattleScene scene)
        {
            BattleConfiguration.ConfigureBattleResultBase(scene, _coeffGold);
            // The map event is notified only when a scene is current and both nodeName and
            // eventName are set.
            if ((UnityEngine.Object)BattleScene.current == (UnityEngine.Object)null || string.IsNullOrEmpty(this.nodeName) || string.IsNullOrEmpty(this.eventName))
                return;
            WorldMap.NotifyEvent(this.nodeName, this.eventName, new JObject(2) { { "countRound", (JValue)BattleScene.current.currentRound }, { "win", (JValue)BattleResult.win } });
        }

        public override void BattleStart(BattleScene scene)
        {
            JObject log = new JObject(4) { { "node", (JValue)this.nodeName }, { "HeroPortait", (JValue)_portrait }, { "army", this.GetsPlayerArmyLog() }, { "enemyArmy", this.GetEnemyArmyLog() } };
            GlobalSingleton<Player>.current.LogAction("battle.challenge.treasure.start", log);
        }

        /// <summary>
        /// Logs the hero army, not the player's own: it walks formation slots in order and skips
        /// slots with no creature or a non-positive count.
        /// </summary>
        private JValue GetsPlayerArmyLog()
        {
            JArray jarray = new JArray();
            for (int slotIndex = 0; slotIndex < this.formationPlayer.slotCount; ++slotIndex)
            {
                int index = this.formationPlayer[slotIndex];
                if (index >= 0 && index < this.slotsPlayer.Count)
                {
                    BattleSlotConfiguration battleSlotConfiguration = this.slotsPlayer[index];
                    if (!((UnityEngine.Object)battleSlotConfiguration.creature == (UnityEngine.Object)null) && battleSlotConfiguration.count > 0)
                        jarray.Add((JValue)new JObject(2) { { "id", (JValue)battleSlotConfiguration.creature.className }, { "count", (JValue)battleSlotConfiguration.count } });
                }
            }
            return jarray;
        }

        public override void BattleEnd(BattleScene scene, bool win)
        {
            JObject target = new JObject();
            target.Add("node", (JValue)this.nodeName);
            target.Add("HeroPortrait", (JValue)_portrait);
            FillBattleEndLog(scene, target);
            GlobalSingleton<Player>.current.LogAction("battle.campaign.treasure.end", target);
            GlobalSingleton<Player>.current.needCheckNode = true;
            GlobalSingleton<Player>.current.lastBattleWin = win;
        }

        public override BattlePlayerBase CreateBattlePlayer(PlayerLocation location, GameObject host)
        {
            BattlePlayerBase basePlayer = base.CreateBattlePlayer(location, host);
            // Only the player-side battle object gets the hero data provider; the enemy is left as
            // the base class made it.
            if ((bool)(UnityEngine.Object)basePlayer && basePlayer.side == PlayerSide.Player)
            {
                BattlePlayer battlePlayer;
                if ((bool)(UnityEngine.Object)(battlePlayer = basePlayer as BattlePlayer))
                {
                    battlePlayer.SetPlayerProvider(_challengeHeroData);
                }
            }

            return basePlayer;
        }
    }
}
