/*
 * Holds the setup for one battle and hands it from the scene that starts the battle to the battle
 * scene. StartBattle stores the configuration in a static slot, copies the previous scene name and
 * the node and event names onto BattleScene, and loads the configured scene; GrabConfiguration
 * then takes the pending configuration and clears the slot. Subclasses supply the category, the
 * enemy slots and the auto-battle log, and may override the hooks the battle scene calls
 * (AwakeBattleScene, BattleStart, BattleEnd, ConfigureBattleResult). Static helpers compute gold
 * and experience from the leadership of lost creatures and write battle logs as JSON.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using BravelandOnline.Core;
using RalteNex;

namespace BravelandOnline
{
    /// <summary>
    /// Subclasses must provide category, GetEnemySlot and FillAutoBattleLog; every other member has
    /// a default that does nothing, returns a fixed value or reads the current player's army.
    /// </summary>
    public abstract class BattleConfiguration : IDisposable
    {
        #region Singleton

        /// <summary>
        /// The configuration waiting to be picked up by the battle scene; null when none is pending
        /// or after it has been grabbed.
        /// </summary>
        private static BattleConfiguration _configuration;

        #endregion

        /// <summary>
        /// Copied to BattleScene.nodeName by StartBattle; eventName below is copied the same way.
        /// </summary>
        public string nodeName;
        public string eventName;
        public bool isCoopBattle = false;

        public abstract string category
        {
            get;
        }

        public string scene { get; protected set; }

        /// <summary>
        /// Subclasses can replace the default scene through the protected setter before StartBattle
        /// loads it.
        /// </summary>
        public BattleConfiguration()
        {
            scene = "battle";
        }

        /// <summary>
        /// These capability flags all default to false, so a subclass has to override one to turn
        /// it on.
        /// </summary>
        public virtual bool isAutoBattleAllowed
        {
            get { return false; }
        }

        public virtual bool isAiBattleAllowed
        {
            get { return false; }
        }

        public virtual bool disableTasks
        {
            get { return false; }
        }

        public virtual bool coopOnly
        {
            get { return false; }
        }
        /// <summary>
        /// The configuration is stored before the level load so it is already pending when the
        /// battle scene calls GrabConfiguration, and the active scene name is read before loading
        /// so previousScene holds the scene being left.
        /// </summary>
        public static void StartBattle(BattleConfiguration configuration)
        {
            Activate(configuration);

            BattleScene.previousScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            BattleScene.nodeName = configuration.nodeName;
            BattleScene.eventName = configuration.eventName;
            Loader.LoadLevel(configuration.scene);
        }

        /// <summary>
        /// Hands the configuration over and clears the slot, so a second call returns null until
        /// another configuration is activated; the Grab hook lets the subclass react to the
        /// handover.
        /// </summary>
        public static BattleConfiguration GrabConfiguration(BattleScene scene)
        {
            BattleConfiguration result = _configuration;
            _configuration = null;

            if (result != null)
            {
                result.Grab();
            }

            return result;
        }

        /// <summary>
        /// Builds a slot from the current player's picked unit at this index (preset -1 is passed
        /// through unchanged); GetPickedUnit also reports inUpgrade, which selects the count
        /// GetAmount returns. When there is no unit or its count is zero or less, the slot is empty
        /// and the result is false.
        /// </summary>
        public static bool GetCurrentPlayerSlot(int index, out BattleSlotConfiguration slot, int preset = -1)
        {
            Player player = Player.current;

            int inUpgrade;
            PlayerUnitData pickedUnit = player.GetPickedUnit(index, out inUpgrade, preset);
            if (pickedUnit != null)
            {
                int amount = pickedUnit.GetAmount(inUpgrade);
                if (amount > 0)
                {
                    slot = new BattleSlotConfiguration
                    {
                        creature = CreatureMetadata.Find(pickedUnit.name),
                        count = amount,
                    };
                    return true;
                }
            }

            slot = new BattleSlotConfiguration();
            return false;
        }

        #region Battle results calculation

        /// <summary>
        /// Gold is 5% of the leadership the enemy lost, plus 300 on a win, scaled down when the
        /// enemy's starting leadership is under 35% of the user's. Example win: enemy lost 2000 of
        /// 2000, user lost 1000 of 10000; amount is 100 + 300 = 400, k = 0.2 so amount becomes 400
        /// * 0.2 / 0.35 ≈ 228.6, and am2 = 228.6 * 0.5 * 0.1 ≈ 11.4, giving goldMinus 11.
        /// </summary>
        public static void CalculateBattleGold(BattleScene scene, float masterGoldFactor, bool win, out int goldPlus, out int goldMinus)
        {
            float loserDeadLeadership = CalcDeadLeadership(scene.cpuPlayer.totalArmy);
            float loserFullLeadership = CalcFullLeadership(scene.cpuPlayer.totalArmy);
            float winnerDeadLeadership = CalcDeadLeadership(scene.userPlayer.totalArmy);
            float winnerFullLeadership = CalcFullLeadership(scene.userPlayer.totalArmy);

            float amount = loserDeadLeadership * 0.05f;
            if (win)
            {
                amount += 300;
            }

            // k is the enemy's starting leadership over the user's; at 0.35 or more the amount is
            // left unscaled.
            float k = loserFullLeadership / winnerFullLeadership;
            if (k < 0.35f)
            {
                amount *= k / 0.35f;
            }

            // am2 is the user's loss share of half the amount, taken before masterGoldFactor and
            // the blessing, so neither of them scales it.
            float am2 = amount * 0.5f * winnerDeadLeadership / winnerFullLeadership;
            amount *= masterGoldFactor;
            amount = Player.current.blessing.UpdateGold(amount);

            // On a loss both values drop to 40%, and the payout never falls below the reduced am2.
            if (!win)
            {
                amount *= 0.4f;
                am2 *= 0.4f;
                if (amount < am2)
                {
                    amount = am2;
                }
            }

            goldPlus = Mathf.FloorToInt(amount);
            goldPlus += win ? scene.GetRewardGold() : 0;
            goldMinus = Mathf.Min(goldPlus, Mathf.FloorToInt(am2));
        }

        public static void AttachDefaultBattleSceneScripts(BattleScene scene)
        {
            scene.gameObject.AddComponent<MoraleBattleScript>();
        }

        /// <summary>
        /// Uses the same gold formula as CalculateBattleGold but writes into BattleResult and also
        /// computes experience as 10% of the enemy's lost leadership times masterXpFactor, passed
        /// through the blessing. A loss below player level 7 zeroes gold, am2 and experience; at
        /// level 7 or above gold follows the 40% rule and experience is halved. Reward gold and
        /// item resources are added only on a win.
        /// </summary>
        public static void ConfigureBattleResultBase(BattleScene scene, float masterGoldFactor = 1, float masterXpFactor = 1)
        {
            BattleResult.isConfigured = true;

            float loserDeadLeadership = CalcDeadLeadership(scene.cpuPlayer.totalArmy);
            float loserFullLeadership = CalcFullLeadership(scene.cpuPlayer.totalArmy);
            float winnerDeadLeadership = CalcDeadLeadership(scene.userPlayer.totalArmy);
            float winnerFullLeadership = CalcFullLeadership(scene.userPlayer.totalArmy);

            float amount = loserDeadLeadership * 0.05f;
            if (BattleResult.win) //User won
            {
                amount += 300;
            }

            float k = loserFullLeadership / winnerFullLeadership;
            if (k < 0.35f)
            {
                amount *= k / 0.35f;
            }

            float am2 = amount * 0.5f * winnerDeadLeadership / winnerFullLeadership;
            amount *= masterGoldFactor;

            float xp = loserDeadLeadership * 0.1f;
            xp *= masterXpFactor;

            amount = Player.current.blessing.UpdateGold(amount);
            xp = Player.current.blessing.UpdateXp(xp);

            if (!BattleResult.win) //User lost
            {
                if (Player.current.level < 7)
                {
                    amount = 0;
                    am2 = 0;
                    xp = 0;
                }
                else
                {
                    amount *= 0.4f;
                    am2 *= 0.4f;
                    if (amount < am2)
                    {
                        amount = am2;
                    }
                    xp *= 0.5f;
                }
            }

            BattleResult.goldPlus = Mathf.FloorToInt(amount);
            if (BattleResult.win)
            {
                BattleResult.goldPlus += scene.GetRewardGold();
                BattleResult.itemResources = scene.GetRewardItemResources();
            }
            BattleResult.goldMinus = Mathf.Min(BattleResult.goldPlus, Mathf.FloorToInt(am2));
            BattleResult.xp = Mathf.FloorToInt(xp);
        }

        /// <summary>
        /// Sums (startCount - count) * leadership over stacks that are not summoned and have
        /// CreatureMetadata; a stack that ended at or above its start count adds nothing. Example:
        /// start 10, now 4, leadership 30 adds 180.
        /// </summary>
        public static float CalcDeadLeadership(List<CreatureStack> army)
        {
            float result = 0;
            for (int i = 0; i < army.Count; i++)
            {
                CreatureStack stack = army[i];

                if (stack.isSummoned) continue;

                CreatureMetadata metadata = stack.creature.GetComponent<CreatureMetadata>();
                if (metadata == null) continue;

                int amount = stack.startCount - stack.count;
                if (amount <= 0) continue;

                result += amount * metadata.leadership;
            }
            return result;
        }

        /// <summary>
        /// Same filter as CalcDeadLeadership, but counts each stack's full starting size.
        /// </summary>
        public static float CalcFullLeadership(List<CreatureStack> army)
        {
            float result = 0;
            for (int i = 0; i < army.Count; i++)
            {
                CreatureStack stack = army[i];

                if (stack.isSummoned) continue;

                CreatureMetadata metadata = stack.creature.GetComponent<CreatureMetadata>();
                if (metadata == null) continue;

                int amount = stack.startCount;
                if (amount <= 0) continue;

                result += amount * metadata.leadership;
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Scans picked-unit indexes 0 to 49 and records id and count for each one present; the
        /// count from GetPickedUnitCount only sets the array's starting capacity.
        /// </summary>
        public static JArray GetPlayerArmyLog()
        {
            Player player = Player.current;

            JArray arr = new JArray(player.GetPickedUnitCount());
            for (int i = 0; i < 50; i++)
            {
                PlayerUnitData pickedUnit = player.GetPickedUnit(i);
                if (pickedUnit != null)
                {
                    arr.Add(new JObject(2)
                    {
                        { "id", pickedUnit.name },
                        { "count", pickedUnit.amount },
                    });
                }
            }

            return arr;
        }

        /// <summary>
        /// Gold and experience are written only when nonzero, so the log omits them instead of
        /// holding zeros.
        /// </summary>
        public static void FillBattleEndLog(BattleScene scene, JObject obj)
        {
            obj["win"] = BattleResult.win;
            obj["time"] = scene.battleTime;

            if (BattleResult.gold != 0)
            {
                obj["gold"] = BattleResult.gold;
            }
            if (BattleResult.xp != 0)
            {
                obj["xp"] = BattleResult.xp;
            }

            if (BattleResult.itemResources != null && BattleResult.itemResources.Count > 0)
            {
                obj["itemResources"] = new JArray()
                    .AddRange(BattleResult.itemResources, (ItemResource x, out JValue y) =>
                    {
                        y = new JObject(2)
                        {
                            { "id", x.id },
                            { "amount", x.amount },
                        };
                        return true;
                    });
            }

            // One entry per stack of the user's total army, with lost count start minus current;
            // summoned stacks are marked "summoned", other stacks without an originalIndex are
            // marked "extra", and damage and healing totals appear only when nonzero.
            obj["losses"] = new JArray()
                .AddRange(SingletonBehaviour<BattleScene>.current.userPlayer.totalArmy, (CreatureStack x, out JValue y) =>
                {
                    int count = x.startCount - x.count;
                    JObject jo = new JObject(2)
                    {
                        { "id", x.creature.metadata.className },
                        { "count", count },
                    };
                    if (x.isSummoned)
                    {
                        jo["summoned"] = true;
                    }
                    else if (x.originalIndex == null)
                    {
                        jo["extra"] = true;
                    }
                    if (x.totalDamaged != 0)
                    {
                        jo["damaged"] = x.totalDamaged;
                    }
                    if (x.totalHealed != 0)
                    {
                        jo["healed"] = x.totalHealed;
                    }
                    y = jo;
                    return true;
                });

            // Mana is logged only when the user side is a BattlePlayer that spent runes.
            BattlePlayer cast = scene.userPlayer as BattlePlayer;
            if (cast != null && cast.runesSpent != 0)
            {
                obj["manaSpent"] = cast.runesSpent;
            }
        }
        public virtual void Dispose() { }

        /// <summary>
        /// By default both the player and ally slots come from the current player's picked army.
        /// </summary>
        public virtual bool GetPlayerSlot(int index, out BattleSlotConfiguration slot)
        {
            return GetCurrentPlayerSlot(index, out slot);
        }

        public virtual bool GetAllySlot(int index, out BattleSlotConfiguration slot)
        {
            return GetCurrentPlayerSlot(index, out slot);
        }

        public abstract bool GetEnemySlot(int index, out BattleSlotConfiguration slot);

        /// <summary>
        /// For each of the player slots 0 to 49 that holds a creature, reports the unit's use under
        /// this battle's category with a "low" band below player level 14 and "high" from 14 on;
        /// nothing is reported when the category is empty. The morale script is attached afterwards
        /// in any case.
        /// </summary>
        public virtual void AwakeBattleScene(BattleScene scene)
        {
            for(int i = 0; i < 50; ++i)
            {
                var slot = new BattleSlotConfiguration();
                if(GetPlayerSlot(i, out slot))
                {
                    if(slot.creature != null && !string.IsNullOrEmpty(category))
                    {
                        GlobalSingleton<PlatformExtrasManager>.current.LogUseUnits(
                            category,
                            Player.current.level < 14 ? "low" : "high",
                            slot.creature.name
                        );
                    }
                }
            }

            AttachDefaultBattleSceneScripts(scene);
        }

        public virtual void BattleStart(BattleScene scene) { }

        public virtual void BattleEnd(BattleScene scene, bool win) { }

        /// <summary>
        /// The base result pays nothing; ConfigureBattleResultBase holds the leadership-based
        /// reward formula.
        /// </summary>
        public virtual void ConfigureBattleResult(BattleScene scene)
        {
            BattleResult.isConfigured = true;

            BattleResult.goldPlus = 0;
            BattleResult.goldMinus = 0;
            BattleResult.xp = 0;
        }

        public virtual void GetPossibleItemResources(List<string> target) { }

        public abstract string FillAutoBattleLog(JObject log);

        public virtual void RefreshArmy() { }

        public virtual bool GetAutoBattleConfiguration(out AutoBattleConfiguration config)
        {
            config = new AutoBattleConfiguration();
            return false;
        }

        /// <summary>
        /// A loss returns a default reward. A win treats every creature in enemy slots 0 to 6 as
        /// killed: with 4000 leadership, gold = round(0.5 * (300 + 200)) = 250 and experience =
        /// 400, both then passed through the blessing, and the experience is further adjusted by
        /// RecalculateBattleResultXP.
        /// </summary>
        public virtual void GetAutoBattleReward(bool victory, out AutoBattleReward reward)
        {
            if(!victory)
            {
                reward = new AutoBattleReward();
                return;
            }

            float deadLeadership = 0.0f;
            for(int i = 0; i < 7; ++i)
            {
                BattleSlotConfiguration slot;
                if (GetEnemySlot(i, out slot))
                {
                    if(slot.creature != null && slot.count > 0)
                    {
                        deadLeadership += slot.count * slot.creature.leadership;
                    }
                }
            }

            reward.victory = true;
            reward.gold = Mathf.RoundToInt(0.5f * (300.0f + 0.05f * deadLeadership));
            reward.xp = Mathf.RoundToInt(0.1f * deadLeadership);

            reward.gold = Mathf.RoundToInt(Player.current.blessing.UpdateGold(reward.gold));
            reward.xp = Mathf.RoundToInt(Player.current.blessing.UpdateXp(reward.xp));
            reward.xp = BattleScene.RecalculateBattleResultXP(reward.xp);

            reward.itemResources = null;
        }

        /// <summary>
        /// The left side becomes the user-controlled BattlePlayer, the right side the CPU enemy;
        /// any other location adds no component and returns null.
        /// </summary>
        public virtual BattlePlayerBase CreateBattlePlayer(PlayerLocation location, GameObject host)
        {
            switch(location)
            {
                case PlayerLocation.Left:
                    {
                        BattlePlayer player = host.AddComponent<BattlePlayer>();
                        player.side = PlayerSide.Player;
                        return player;
                    }
                case PlayerLocation.Right:
                    {
                        BattleCpuPlayer cpu = host.AddComponent<BattleCpuPlayer>();
                        cpu.side = PlayerSide.Enemy;
                        return cpu;
                    }
            }

            return null;
        }

        /// <summary>
        /// Sets the pending configuration without loading a scene; StartBattle uses it before
        /// loading.
        /// </summary>
        protected static void Activate(BattleConfiguration config)
        {
            _configuration = config;
        }

        /// <summary>
        /// Called by GrabConfiguration once the battle scene has taken this configuration.
        /// </summary>
        protected virtual void Grab() { }

        /// <summary>
        /// Power is count * leadership * coolness summed over player slots 0 to 49 and enemy slots
        /// 0 to 6. The chance is 1 when the enemy has no power or ours exceeds 1.1 times theirs;
        /// otherwise it is ours / (1.1 * theirs) - 0.6 clamped to 0..1. Example: 880 against 1000
        /// gives 0.8 - 0.6 = 0.2, and any ratio at or below 0.6 gives 0.
        /// </summary>
        protected float GetAutoWinChance()
        {
            float ourPower = 0.0f;
            for (int i = 0; i < 50; i++)
            {
                BattleSlotConfiguration slot;
                if (GetPlayerSlot(i, out slot))
                {
                    if (slot.creature != null && slot.count > 0)
                    {
                        ourPower += slot.count * slot.creature.leadership * slot.creature.coolness;
                    }
                }
            }

            float enemyPower = 0.0f;
            for (int i = 0; i < 7; i++)
            {
                BattleSlotConfiguration slot;
                if (GetEnemySlot(i, out slot))
                {
                    if (slot.creature != null && slot.count > 0)
                    {
                        enemyPower += slot.count * slot.creature.leadership * slot.creature.coolness;
                    }
                }
            }

            if (enemyPower <= Mathf.Epsilon || ourPower > 1.1f * enemyPower) { return 1.0f; }
            return Mathf.Clamp01(ourPower / (1.1f * enemyPower) - 0.6f);
        }

        public virtual void StartClanBattle()
        {
        }

        public virtual bool CheckArmyStars()
        {
            return true;
        }

        public virtual bool IsBossBattle()
        {
            return true;
        }
    }
}
