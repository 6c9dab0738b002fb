/*
 * Configures a PvP duel against a DuelsEnemy. The constructor first rewrites the enemy army in
 * place: units the player cannot use are swapped for available creatures of the same level, then
 * the highest-level units are traded down until the total of creature levels is 15 or less. It
 * then picks the arena from the league of the player's rating. The army helpers share a four-entry
 * leadership array indexed by profession, which sets unit counts for swapped creatures. At runtime
 * the enemy CPU is set up from the enemy, awake adds a DuelBattleScript and fills the duel UI, and
 * BattleEnd raises onReportDuelFinish before logging.
 */
using BravelandOnline.Core;
using LitJson;
using PPTech;
using System;
using System.Collections.Generic;
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
    public class DuelBattleConfiguration : BattleConfiguration
    {
        /// <summary>
        /// Static event raised at the start of every duel's BattleEnd with the scene and the win
        /// flag.
        /// </summary>
        public static Event<BattleScene, bool> onReportDuelFinish = new Event<BattleScene, bool>();
        private readonly DuelsEnemy _enemy;
        /// <summary>
        /// Set in AwakeBattleScene so BattleEnd can read medalsReported; it is still null if the
        /// scene never awoke.
        /// </summary>
        private DuelBattleScript _script;
        private int _league;

        public DuelBattleConfiguration(DuelsEnemy enemy)
        {
            this._enemy = enemy;
            // Mutates the enemy's army array in place, so the DuelsEnemy passed in sees the
            // rewritten army.
            ConfigureArmy();
            _league = Tables.GetPlayerLeague(GlobalSingleton<Player>.current.cache.rating);
            scene = Tables.Leagues[_league].Arena;
        }

        public override String category { get { return "PvP"; } }

        public override bool GetEnemySlot(int index, out BattleSlotConfiguration slot)
        {
            DuelsEnemyUnit[] units = _enemy.army;
            CreatureMetadata unit;
            // Indexes past the end, a null army, types that do not resolve and non-positive counts
            // all yield an empty slot.
            if (units == null || index >= units.Length || !(unit = CreatureMetadata.Find(units[index].type)) ||
                units[index].count <= 0)
            {
                slot = new BattleSlotConfiguration();
                return false;
            }

            slot = new BattleSlotConfiguration()
            {
                creature = unit,
                count = units[index].count,
            };
			return true;
        }

	    public override BattlePlayerBase CreateBattlePlayer (PlayerLocation location, GameObject host) {
		    var result = base.CreateBattlePlayer (location, host);
            if (result && result.side == PlayerSide.Enemy) {
                BattleCpuPlayer cpu;

		        if (result && (cpu = result as BattleCpuPlayer) != null) {
		            // An Unknown faction is stored as Knights on the enemy before the CPU is set
		            // up from it.
		            if(this._enemy.faction == CreatureFaction.Unknown)
		                this._enemy.faction = CreatureFaction.Knights;
                    cpu.Setup(this._enemy, null);
		        }
		    }

            return result;
        }

        public override void ConfigureBattleResult(BattleScene scene)
        {
            ConfigureBattleResultBase(scene);

            GlobalSingleton<Player>.current.duelSettings.ConfigurationBattleResult();
            if(BattleResult.win)
            {
                GlobalSingleton<Player>.current.chestDuels.ResetTimeDuel();
                GlobalSingleton<PlatformExtrasManager>.current.LogWinDuel();
            }
        }

		public override void AwakeBattleScene (BattleScene scene)
		{
			base.AwakeBattleScene (scene);
            var script = this._script = scene.gameObject.AddComponent<DuelBattleScript>();
			script.enemyId = this._enemy.id;
			// A new seed is drawn on each awake and handed to the duel script.
			script.arenaRandomSeed = UnityEngine.Random.Range (Int32.MinValue, Int32.MaxValue);
			script.league = this._league;

            // The duel panel is made visible and filled with the enemy's name and rating; the name
            // is then scaled to fit a width of 190.
            scene.ui.duelController.opacity = 1f;
            scene.ui.duelEnemyName.text = _enemy.name;
            Utilities.ScaleTextWidth(scene.ui.duelEnemyName, 190);
            scene.ui.duelEnemyRating.text = _enemy.rating.ToString();

            scene.ui.heroEnemyButton.IsEnabled = true;
		    // Tapping the enemy hero button opens the enemy's profile.
		    scene.ui.heroEnemyButton.Tap = ((PPButtonBase b) => {
		        HeroProfilePopup.Create(_enemy);
            });

            GlobalSingleton<PlatformExtrasManager>.current.LogStartDuel();
        }

        public override void BattleStart(BattleScene scene)
        {
            var log = new JObject()
            {
                {"enemy", _enemy.id},
                {"enemyArmy", GetEnemyArmyLog()},
                {"army", GetPlayerArmyLog()}
            };
            GlobalSingleton<Player>.current.LogAction("battle.duel.start", log);
        }

        public override void BattleEnd(BattleScene scene, bool win)
        {
            // Subscribers are notified before the end log is written.
            onReportDuelFinish.Fire(scene, win);

            var log = new JObject()
            {
                {"enemy", _enemy.id},
                {"medals", _script ? _script.medalsReported : 0},
            };
            FillBattleEndLog(scene, log);
            GlobalSingleton<Player>.current.LogAction("battle.duel.end", log);
        }

        public override String FillAutoBattleLog(LitJson.JObject log)
        {
            log["enemy"] = _enemy.id;
            log["enemyArmy"] = GetEnemyArmyLog();
            log["army"] = GetPlayerArmyLog();
            return "battle.duel.auto";
        }

        private JValue GetEnemyArmyLog()
        {
            var log = new JArray();
            // Every army entry is converted, with no filtering, including slots whose type
            // UnknownFactions left null.
            return log.AddRange(
                _enemy.army,
                (DuelsEnemyUnit x, out JValue y) =>
                {
                    y = new JObject(2) { { "id", x.type }, { "count", x.count } };
                    return true;
                });
        }

        private void ConfigureArmy()
        {
            if (this._enemy.army == null)
                return;

            // Leadership is computed from the army as received, before any swaps, because
            // UnknownFactions and Replace size new units from it.
            var leadership = new int[4];
            CalcLeadership(leadership);
            UnknownFactions(leadership);

            var count = CountStars();

            // Each pass replaces the highest-level unit with a creature at least one level lower,
            // so the total falls by at least 1; levels 5, 5, 4 and 3 total 17, and swapping one 5
            // for a 4 gives 16. The loop stops early if no replacement is found.
            while (count > 15)
            {
                var creature = GetCreatureWithMaxLevel();
                // Candidates are available creatures at least one level below the one being
                // replaced, sorted from highest level down, so the first match is the strongest
                // allowed.
                var creatures = CreatureMetadata.FindFilterSortAvailable(
                    c => c.level <= creature.level - 1,
                    (a, b) => b.level - a.level);

                var replacement = FindReplacement(creatures, creature);
                if (replacement == null)
                    break;
                Replace(creature, replacement, ref count, leadership);
            }
        }

        /// <summary>
        /// Replaces each unit whose creature is not available to the player with the first
        /// same-level available creature not already in the army, sizing its count as the
        /// profession's leadership divided by the creature's leadership; 120 divided by 40 gives 3.
        /// </summary>
        private void UnknownFactions(int [] leadership )
        {
            var length = _enemy.army.Length;
            for (int i = 0; i < length; ++i)
            {
                var meta = CreatureMetadata.Find(_enemy.army[i].type);
                if (meta == null)
                    continue;

                if (meta.CheckAvailableForPlayer())
                    continue;

                var creatures = CreatureMetadata.FindFilterSortAvailable(c => c.level == meta.level, null);
                if( creatures == null || creatures.Count == 0)
                {
                    _enemy.army[i].type = null;
                    continue;
                }

                // The type is cleared before the search, so the slot stays empty when every
                // same-level candidate is already in the army.
                _enemy.army[i].type = null;
                for (int c = 0; c < creatures.Count; ++c)
                {
                    bool find = false;
                    for (int a = 0; a < _enemy.army.Length; ++a)
                    {
                        if (String.IsNullOrEmpty(_enemy.army[a].type))
                            continue;

                        if(_enemy.army[a].type == creatures[c].name)
                        {
                            find = true;
                            break;
                        }
                    }
                    if (!find)
                    {
                        _enemy.army[i].type = creatures[c].name;
                        _enemy.army[i].count = leadership[(int)creatures[c].profession] / creatures[c].leadership;
                        break;
                    }
                }          
            }
        }

        /// <summary>
        /// Totals the levels of units whose type resolves to a creature; this is the star count
        /// that ConfigureArmy keeps at 15 or less.
        /// </summary>
        private int CountStars()
        {
            var units = _enemy.army;
            var count = 0;
            for (int i = 0; i < units.Length; ++i)
            {
                var meta = CreatureMetadata.Find(units[i].type);
                if (meta == null)
                    continue;

                count += meta.level;
            }

            return count;
        }

        /// <summary>
        /// Sets each profession's entry to a unit's leadership times its count, so a later unit
        /// with the same profession overwrites an earlier one. Professions with no unit then take
        /// the smallest non-zero entry, turning [0, 200, 0, 80] into [80, 200, 80, 80].
        /// </summary>
        private void CalcLeadership(int[] leadership)
        {
            var units = _enemy.army;
            for (int i = 0; i < units.Length; ++i)
            {
                var meta = CreatureMetadata.Find(units[i].type);
                if (meta == null)
                    continue;

                leadership[(int)meta.profession] = meta.leadership * units[i].count;
            }

            var depfault = Int32.MaxValue;
            for (int i = 0; i < leadership.Length; ++i)
            {
                if (leadership[i] == 0)
                    continue;

                if (depfault > leadership[i])
                    depfault = leadership[i];
            }

            for (int i = 0; i < leadership.Length; ++i)
            {
                if (leadership[i] == 0)
                    leadership[i] = depfault;
            }
        }

        /// <summary>
        /// The strict comparison keeps the first unit found among those with equal top level.
        /// </summary>
        private CreatureMetadata GetCreatureWithMaxLevel()
        {
            var units = _enemy.army;
            CreatureMetadata leadCreature = null;

            for (int i = 0; i < units.Length; ++i)
            {
                var meta = CreatureMetadata.Find(units[i].type);
                if (meta == null)
                    continue;

                if (leadCreature == null || leadCreature.level < meta.level)
                    leadCreature = meta;
            }

            return leadCreature;
        }

        /// <summary>
        /// First looks for a candidate of the same faction and the same shooter kind not already in
        /// the army, then drops the faction rule; the list's level order makes each pass pick the
        /// highest level that fits.
        /// </summary>
        private CreatureMetadata FindReplacement(List<CreatureMetadata> creature, CreatureMetadata template)
        {
            if (creature == null)
                return null;

            foreach (var c in creature)
            {
                if (c.faction != template.faction)
                    continue;
                if (c.creature.isShooter != template.creature.isShooter)
                    continue;

                if (HasInArmy(c))
                    continue;
                return c;
            }

            foreach (var c in creature)
            {
                if (c.creature.isShooter != template.creature.isShooter)
                    continue;

                if (HasInArmy(c))
                    continue;
                return c;
            }

            return null;
        }

        /// <summary>
        /// Only the first unit with a's type is changed; its new count comes from b's profession
        /// leadership, and count moves by the level difference, so a 5 replaced by a 3 lowers it by
        /// 2.
        /// </summary>
        private void Replace(CreatureMetadata a, CreatureMetadata b, ref int count, int[] leadership)
        {
            count += (b.level - a.level);
            var units = _enemy.army;
            for (int i = 0; i < units.Length; ++i)
                if (units[i].type == a.name)
                {
                    units[i].type = b.name;
                    units[i].count = leadership[(int)b.profession] / b.leadership;
                    break;
                }
        }

        /// <summary>
        /// Compares unit types with the creature's name, the same key Replace and UnknownFactions
        /// write.
        /// </summary>
        private bool HasInArmy(CreatureMetadata creature)
        {
            var units = _enemy.army;
            for (int i = 0; i < units.Length; ++i)
                if (units[i].type == creature.name)
                    return true;

            return false;
        }
    }
}
