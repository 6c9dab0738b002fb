/*
 * Handles a dungeon battle spot on the world map. Awake loads dungeon data from the campaign and
 * dungeon ids, and Configure restores the win counter and a cached enemy army from saved config.
 * Fire rejects terminated or closed dungeons with a popup, and otherwise defers to the base event.
 * FireUnlocked builds a battle configuration and shows the start popup. ProcessNotification
 * applies the battle result to the win counter, cooldown, enemy cache and saved config, with
 * virtual hooks around it that subclasses override.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using RalteNex;
using UnityEngine;
using BravelandOnline.Core;
using BravelandOnline.Metadata;

namespace BravelandOnline
{
    public class DungeonEvent : CooldownEvent
    {
        [Header("Dungeon")]
        public Node terminatorNode;

        [Header("Convenience")]
        public bool autoStepBack = true;

        public string campaignId;

        public string dungeonId;

        [BattleArena]
        public string arena;

        public string coinNameSprite;

        /// <summary>
        /// Stays null unless both ids are non-empty in Awake; a null value makes isOpen return
        /// false and stops EnsureBattleConfig from building a configuration.
        /// </summary>
        protected DungeonData dungeonData;
    
        protected BattleConfiguration battleConfig;

        /// <summary>
        /// Enemy army cache. It is filled by SaveEnemyArmy or restored by Configure, passed to each
        /// battle configuration built afterwards, and cleared after an auto battle or a win.
        /// </summary>
        protected List<BattleSlotConfiguration> _enemyArmy;

        /// <summary>
        /// Set after an auto battle so EnsureBattleConfig rebuilds battleConfig even when one
        /// already exists; nothing shown here resets it.
        /// </summary>
        private bool _changeBattleConfig;

        public override string coinSprite
        {
            // Uses coinNameSprite, with "coin" passed to IfWhiteSpace as the fallback.
            get { return this.coinNameSprite.IfWhiteSpace("coin"); }
        }

        public bool IsTerminated()
        {
            // Relies on Unity's object-to-bool check, so a missing or destroyed node counts as not
            // terminated.
            return this.terminatorNode && this.terminatorNode.isEnabled;
        }
	
        protected override void Awake()
        {
            base.Awake();
            if (!String.IsNullOrEmpty(this.campaignId) &&
                !String.IsNullOrEmpty(this.dungeonId))
            {
                this.dungeonData = DungeonData.FromData(this.campaignId,
                                                        this.dungeonId);
            }
        }

        public override AdventureBattleInfo GetAdventureBattleInfo()
        {
            return new AdventureBattleInfo { battleId = dungeonId, campaignId = campaignId, type = AdventureBattleType.Dungeon };
        }

        public override void Configure(JObject config)
        {
            base.Configure(config);
            if (this.dungeonData != null)
            {
                // A config with no "countWin" key resets the counter to 0.
                this.dungeonData.countWin = config.Int("countWin",0);
            }
            var jsEnemyArmy = config.Object("enemyArmy");
            if (jsEnemyArmy != null)
            {
                var time = jsEnemyArmy.DateTime("time");
                // The saved army carries a local timestamp from SaveEnemyArmy; it is kept only for
                // 15 minutes (900 s). For example, an army saved 10 minutes ago (600 s) is
                // rebuilt, and one saved 20 minutes ago is dropped.
                if ((DateTime.Now - time).TotalSeconds >= 15 * 60)
                {
                    this._enemyArmy = null;
                }
                else
                {
                    var jsArmy = jsEnemyArmy.Array("array");
                    this._enemyArmy = new List<BattleSlotConfiguration>(jsArmy.Count);
                    for (int i = 0; i < jsArmy.Count; i++)
                    {
                        // Creatures are looked up by class name, which matches the "name" that
                        // SaveEnemyArmy writes.
                        this._enemyArmy.Add(new BattleSlotConfiguration
                            {
                                creature = CreatureMetadata.Find(jsArmy[i].String("name")),
                                count = jsArmy[i].Int("count")
                            });
                    }
                }
            }
        }

        public override IEnumerator Fire()
        {
            // Termination is checked before opening days, so a terminated dungeon always shows its
            // termination message, even on an open day.
            if (this.IsTerminated())
            {
                return TerminatedCoroutine();
            }
			
            if (!this.isOpen(DateTime.Now.DayOfWeek))
            {
                return this.CloseCoroutine();
            }

            return base.Fire();
        }

        IEnumerator CloseCoroutine()
        {
            // The message is formatted with the localized list of open days. The coroutine waits
            // until Unity destroys the popup, then steps the hero back.
            var popup = AlertPopup.Create(string.Format(
                        Localization.GetMessage("DungeonEvent.ScareAllTheBandits"),
                        GetStringOpenDays()));
            while (popup)
            {
                yield return null;
            }
            node.map.StepBack();
        }

        IEnumerator TerminatedCoroutine()
        {
            var popup = AlertPopup.Create(Localization.GetMessage("ChallengeTreasureEvent.NewEnemiesNewLands"));
            while (popup) yield return null;
            node.map.StepBack();
        }

        protected override IEnumerator FireUnlocked()
        {
            // The return value is ignored; battleConfig is dereferenced next, so dungeonData must
            // exist when no configuration is cached.
            EnsureBattleConfig();
            battleConfig.nodeName = this.node.name;
            battleConfig.eventName = this.name;
            var battlePopup = (BattleStartPopup)BattleStartPopup.Spawn(WorldMap.current.battleStartPopupPrototype);
            battlePopup.battleConfig = battleConfig;
            // OnBattleStart refreshes the army and then drops battleConfig, so the next firing
            // builds a fresh configuration.
            battlePopup.onBeforeStartBattle = this.OnBattleStart;
            battlePopup.onCancel = delegate
            {
                // stopExecution is set before stepping back, so a cancel aborts the event instead
                // of counting as a completed visit.
                this.stopExecution = true;
                node.map.StepBack();
            }; 
            // The coroutine stays alive until the popup object is destroyed.
            while (battlePopup) 
            {
                yield return null;
            }
        }

        public override string FillCooldownLog(JObject log)
        {
            log["campaign"] = campaignId;
            log["dungeon"] = dungeonId;
            return "battle.dungeon.cooldown";
        }

        public override IEnumerator ProcessNotification(JValue notification)
        {
            yield return this.StartProcessNotification(notification);

            // A notification that carries countRound only adjusts the win counter and then exits,
            // skipping the cooldown, clearing and step-back logic below.
            if (!notification.IsNull("countRound"))
            {
                if (notification.Bool("win"))
                {
                    // On a win without dungeonData, the stored counter is written as 1 rather than
                    // incremented.
                    int countWin = 1;
                    if (this.dungeonData != null)
                    {
                        this.dungeonData.countWin++;
                        countWin = this.dungeonData.countWin;
                    }
                    this.configW["countWin"] = countWin;
                }
                else if (notification.Int("countRound")>=3)
                {
                    // A loss is penalised only when countRound is at least 3. The counter drops by
                    // 10 but not below 0: 15 becomes 5, and 7 becomes 0. Losses with fewer rounds
                    // leave it unchanged.
                    int countWin = 0;
                    if (this.dungeonData != null)
                    {
                        this.dungeonData.countWin = Mathf.Max(0, this.dungeonData.countWin - 10);
                        countWin = this.dungeonData.countWin;
                    }
                    this.configW["countWin"] = countWin;
                }
                yield break;
            }
			
            yield return this.OnBattleFinish(notification);
		
            if (this.dungeonData != null)
            {
                // Only manual battles start a cooldown. finishedOn defaults to now, and the unlock
                // time is set only if it is still in the future. For example, a battle finished 10
                // minutes ago with a 1-hour cooldown unlocks in 50 minutes.
                if (!notification.Bool("auto"))
                {
                    var now = DateTime.UtcNow;
                    var finishTime = notification.DateTimeUtc("finishedOn", now);
                    var unlockTime = finishTime + this.dungeonData.Cooldown;
                    if (unlockTime > now)
                    {
                        this.unlockTimeUtc = unlockTime;
                        this.configW["notifyDungeon"] = true;
                    }
                }
            }

            if (notification.Bool("auto"))
            {
                // After an auto battle the cached configuration and any saved enemy army are
                // discarded, so the next battle is built again.
                _changeBattleConfig = true;
                if (this.configW.Remove("enemyArmy") && this._enemyArmy != null)
                {
                    this._enemyArmy.Clear();
                }
            }

            if (notification.Bool("win"))
            {
                // A win marks the dungeon cleared and drops the saved enemy army, whether the
                // battle was auto or manual.
                this.configW["cleared"] = true;
				
                if (this.configW.Remove("enemyArmy") && this._enemyArmy != null)
                {
                    this._enemyArmy.Clear();
                }
            }
		
            if (this.autoStepBack)
            {
                WorldMap map = this.node.map;
                if (map.hero.node == this.node)
                {
                    map.StepBack();
                }
            }

            // Saves player data after config changes so the cooldown, counters and flags persist.
            BravelandOnline.Core.Player.current.Save();

            yield return this.EndProcessNotification(notification);
        }

        protected virtual IEnumerator StartProcessNotification(JValue notification)
        {
            return null;
        }

        protected virtual IEnumerator OnBattleFinish(JValue notification)
        {
            return null;
        }

        protected virtual IEnumerator EndProcessNotification(JValue notification)
        {
            // The default end hook passes the win flag to BattleEvent.AfterBattleOffer; subclasses
            // that override it replace this call.
            var win = notification.Bool("win");
            BattleEvent.AfterBattleOffer(win);
            return null;
        }

        public override string GetSpotSprite()
        {
            // Terminated dungeons show "spot_common", unlocked and open ones show "spot_battle",
            // and all others show "spot_active".
            return IsTerminated() ? "spot_common" : (isUnlocked 
                && isOpen(DateTime.Now.DayOfWeek) ? "spot_battle" : "spot_active");
        }

        public void SaveEnemyArmy(List<BattleSlotConfiguration> units)
        {
            // A null list leaves the existing cache and config untouched.
            if (units == null) return;
            if (this._enemyArmy == null)
            {
                this._enemyArmy = new List<BattleSlotConfiguration>(units.Count);
            }
            else
            {
                this._enemyArmy.Clear();
            }
            var jsArmy = new JArray(units.Count);
            for (int i = 0; i < units.Count; i++)
            {
                // Slots with no creature or a non-positive count are left out of both the saved
                // JSON and the in-memory cache.
                if (units[i].creature != null)
                {
                    if (units[i].count > 0)
                    {
                        jsArmy.Add(new JObject
                            {
                                {"name", units[i].creature.className}, {"count", units[i].count}
                            });
                        this._enemyArmy.Add(new BattleSlotConfiguration
                            {
                                creature = units[i].creature,
                                count = units[i].count
                            });
                    }
                }
            }
            // The local-time timestamp is what Configure compares against DateTime.Now to expire
            // the army after 15 minutes.
            this.configW["enemyArmy"] = new JObject { { "array", jsArmy }, { "time", DateTime.Now } };
            BravelandOnline.Core.Player.current.Save();
        }

        protected override bool isIconVisible()
        {
            return base.isIconVisible() && !IsTerminated();
        }

        bool EnsureBattleConfig()
        {
            // A configuration is built when none is cached or when an auto battle flagged a
            // rebuild, and only if dungeonData exists; otherwise the current value is kept.
            var make = battleConfig == null || _changeBattleConfig;
            if (make && dungeonData != null)
            {
                battleConfig = new DungeonBattleConfiguration(dungeonData, this, this._enemyArmy);
            }
            return battleConfig != null;
        }

        protected override bool isOpen(DayOfWeek day)
        {
            if (this.dungeonData == null) return false;
            // While the player's level is below minLevelClosed, the dungeon counts as open on
            // every day.
            if (this.dungeonData.minLevelClosed > BravelandOnline.Core.Player.current.level) return true;
            if (this.dungeonData.openedDays == null) return false;
            for (int i = 0; i < this.dungeonData.openedDays.Count; i++)
            {
                if (this.dungeonData.openedDays[i] == day) return true;
            }
            return false;
        }

        string GetStringOpenDays()
        {
            if (this.dungeonData == null) return null;
            if (this.dungeonData.openedDays == null) return null;
            var str = new System.Text.StringBuilder();
            // Joins all days but the last with ", " and then appends " And " with the last day,
            // using localized "Common.<DayOfWeek>" messages. For example, [Monday, Wednesday,
            // Friday] gives "Monday, Wednesday And Friday" in localized form.
            for (int i = 0; i < this.dungeonData.openedDays.Count-1; i++)
            {
                var day = this.dungeonData.openedDays[i].ToString();
                str.Append(Localization.GetMessage("Common." + day));
                if (i < this.dungeonData.openedDays.Count -2)
                {
                    str.Append(", ");
                }
            }
            // With one day the loop runs zero times, so that day is appended alone.
            if (this.dungeonData.openedDays.Count == 1)
            {
                 str.Append(Localization.GetMessage("Common." + this.dungeonData.openedDays[0].ToString()));
            }else 
            {
                var day = this.dungeonData.openedDays[this.dungeonData.openedDays.Count-1].ToString();
                str.Append(" ");
                str.Append(Localization.GetMessage("Common.And"));
                str.Append(" " + Localization.GetMessage("Common." + day));
            }

            return str.ToString();
        }

        protected virtual void OnBattleStart()
        {
            // Drops the configuration after refreshing its army, so EnsureBattleConfig builds a
            // new one on the next firing.
            battleConfig.RefreshArmy();
            battleConfig = null;
        }
    }
}
