/*
 * Strikes stacks with a spell on a schedule once a battle runs long. At each round start,
 * OnStartRound activates the script after roundsBeforeForced rounds, or from roundsBeforeCheck on
 * once the summed hit points of all non-neutral sides stop dropping for roundsWithoutDecrease
 * checks in a row. Once active it returns the Fire coroutine every period rounds, which casts the
 * spell twice: the first strike of the first run hits the highest-HP stack of the side with the
 * least total hit points, and later strikes hit the highest-HP stack of a chosen side, with the
 * second strike of each run moving to another side where one exists. _prevTarget carries the last
 * targeted side between picks, and level rises every levelIncrementRounds runs, raising the value
 * GetDamage returns.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BravelandOnline.Core;
using RalteNex;

namespace BravelandOnline
{
    public class ArmageddonBattleScript : BattleSceneScript
    {
        #region Fields

        [SerializeField]
        private ActionDamageType _damageType;
        [SerializeField]
        private int _damageBaseValue;
        [SerializeField]
        private int _damagePerLevelValue;
        [SerializeField, EnumFlag]
        private ActionDamageFlags _damageFlags;
        [SerializeField]
        private Spell _armageddonSpell;
        [SerializeField]
        private GameObject _prerollPrototype;

        /// <summary>
        /// _turnsLeft starts at 0, so the round that activates the script fires at once.
        /// </summary>
        private bool _isActivated;
        private int _turnsLeft;
        /// <summary>
        /// Lowest summed hit points seen so far; null until the first check round.
        /// </summary>
        private int? _totalHp;
        private int _roundsWithoutDecrease;
        private BattlePlayerBase _prevTarget;
        private bool _prerollShown;
        /// <summary>
        /// Counts runs of Fire that completed both strikes; an early stop leaves it unchanged.
        /// </summary>
        private int _timesFired;

        #endregion


        /// <summary>
        /// level, levelIncrement and levelIncrementRounds stay 0 unless set, so by default the
        /// level never changes.
        /// </summary>
        public ArmageddonBattleScript()
        {
            //Properties
            roundsBeforeCheck = 25;
            roundsWithoutDecrease = 2;
            roundsBeforeForced = 100;
            period = 5;
        }

        #region Script properties

        public int roundsBeforeCheck
        {
            get;
            set;
        }

        public int roundsWithoutDecrease
        {
            get;
            set;
        }

        public int roundsBeforeForced
        {
            get;
            set;
        }

        public int period
        {
            get;
            set;
        }

        public int level
        {
            get;
            set;
        }

        public int levelIncrement
        {
            get;
            set;
        }

        public int levelIncrementRounds
        {
            get;
            set;
        }

        #endregion


        /// <summary>
        /// The setter also switches the scene timer's armageddon mode, when the scene has a timer.
        /// </summary>
        public bool isActivated
        {
            get { return _isActivated; }
            set
            {
                _isActivated = value;

                BattleScene scene = BattleScene.current;
                if (scene.battleSceneTimer)
                {
                    scene.battleSceneTimer.armageddonMode = value;
                }
            }
        }

        #region Private methods

        /// <summary>
        /// Each pass first checks the non-neutral sides and stops the whole run when any of them
        /// has no living stacks or no target is found. The intro object is shown only once, and the
        /// coroutine waits until it is destroyed. While the spell plays, the time scale follows the
        /// speed button (2, or 3.4 during an AI battle) or else the remote speed factor, at 60 FPS;
        /// both are reset after each strike.
        /// </summary>
        IEnumerator Fire()
        {
            int strikes = 0;
            while (strikes < 2)
            {
                BattleScene scene = BattleScene.current;
                List<BattlePlayerBase> all = scene.players;

                for (int i = 0, count = all.Count; i < count; i++)
                {
                    BattlePlayerBase player = all[i];
                    if (!CheckPlayer(player)) continue;
                    // An empty side means the battle is decided, so no further strike is made.
                    if (player.aliveArmy.Count == 0) yield break;
                }

                CreatureStack target = null;
                if (_timesFired == 0 && strikes == 0)
                {
                    target = PickInitialTarget();
                }
                else
                {
                    // Passing true on the second strike makes PickMaxHPTarget move to a different
                    // side than the first strike.
                    target = PickMaxHPTarget(strikes == 1);
                }
                if (!target) yield break;

                if (!_prerollShown)
                {
                    _prerollShown = true;

                    GameObject preroll = Instantiate(_prerollPrototype, new Vector3(0, 0, 5), Quaternion.identity);
                    while (preroll)
                    {
                        yield return null;
                    }
                }

                // Raised only on the first strike of a run: with levelIncrementRounds 3 the level
                // grows at the start of runs with _timesFired 3, 6, 9 and so on.
                if (strikes == 0 && levelIncrementRounds > 0 && _timesFired > 0 && _timesFired % levelIncrementRounds == 0)
                {
                    level += levelIncrement;
                }

                if (scene.ui.speedButton.isSelected)
                {
                    float aiBattleSpeedFactor = scene.aiBattleActivated ? 1.7f : 1f;
                    Time.timeScale = 2.0f * aiBattleSpeedFactor;
                }
                else
                {
                    Time.timeScale = Player.current.cache.vars.remoteSpeedModeFactor;
                }
                RalteNex.PlatformConfiguration.current.SetFps(RalteNex.PlatformConfigurationFps.FPS_60);

                yield return null;

                _armageddonSpell.UpdateState();
                // The spell's coroutine is stepped here and each value it yields is passed on, so
                // Fire waits exactly as long as the spell does.
                IEnumerator e = _armageddonSpell.Logic(target.tile);
                while (e.MoveNext()) yield return e.Current;

                Time.timeScale = 1.0f;
                RalteNex.PlatformConfiguration.current.SetFps(RalteNex.PlatformConfigurationFps.DEFAULT);

                strikes++;
            }
            _timesFired++;
        }

        /// <summary>
        /// Neutral players are never counted, targeted or checked for living stacks.
        /// </summary>
        bool CheckPlayer(BattlePlayerBase player)
        {
            if (player.side == PlayerSide.Neutral) return false;

            return true;
        }

        /// <summary>
        /// Counts the eligible sides other than the last one targeted and picks one of them
        /// uniformly; when only the last one is left, _prevTarget is cleared so the second loop no
        /// longer skips it. The chosen side is remembered, and one of its living stacks is returned
        /// at random.
        /// </summary>
        CreatureStack PickRandomTarget()
        {
            int count = 0;
            BattleScene scene = BattleScene.current;
            List<BattlePlayerBase> all = scene.players;

            for (int i = 0, size = all.Count; i < size; i++)
            {
                BattlePlayerBase player = all[i];
                if (player == _prevTarget) continue;
                if (!CheckPlayer(player)) continue;
                if (player.aliveArmy.Count == 0) continue;

                count++;
            }

            if (count == 0 && _prevTarget != null && CheckPlayer(_prevTarget) && _prevTarget.aliveArmy.Count > 0)
            {
                count = 1;
                _prevTarget = null;
            }

            if (count > 0)
            {
                int index;
                if (count == 1)
                {
                    index = 0;
                }
                else index = scene.random.Range(0, count);

                for (int i = 0, size = all.Count; i < size; i++)
                {
                    BattlePlayerBase player = all[i];
                    if (player == _prevTarget) continue;
                    if (!CheckPlayer(player)) continue;
                    if (player.aliveArmy.Count == 0) continue;

                    if (index == 0)
                    {
                        _prevTarget = player;

                        int index2;
                        if (player.aliveArmy.Count == 1)
                        {
                            index2 = 0;
                        }
                        else index2 = scene.random.Range(0, player.aliveArmy.Count);

                        return player.aliveArmy[index2];
                    }
                    else index--;
                }
            }

            return null;
        }

        /// <summary>
        /// Picks the eligible side whose living stacks have the highest summed power, keeping the
        /// earlier side on ties, remembers it and returns one of its living stacks at random.
        /// </summary>
        CreatureStack PickStrongestTarget()
        {
            BattlePlayerBase player = null;

            int ourPower = 0;
            List<BattlePlayerBase> all = BattleScene.current.players;

            for (int i = 0, size = all.Count; i < size; i++)
            {
                BattlePlayerBase pl = all[i];
                if (!CheckPlayer(pl)) continue;
                if (pl.aliveArmy.Count == 0) continue;

                int power = 0;
                for (int j = 0, count = pl.aliveArmy.Count; j < count; j++)
                {
                    power += pl.aliveArmy[j].power;
                }

                if (player == null || power > ourPower)
                {
                    ourPower = power;
                    player = pl;
                }
            }

            if (player == null && _prevTarget != null && CheckPlayer(_prevTarget) && _prevTarget.aliveArmy.Count > 0)
                player = _prevTarget;
            if (player == null) return null;

            _prevTarget = player;

            BattleScene scene = BattleScene.current;

            int index2;
            if (player.aliveArmy.Count == 1)
            {
                index2 = 0;
            }
            else index2 = scene.random.Range(0, player.aliveArmy.Count);

            return player.aliveArmy[index2];
        }

        /// <summary>
        /// Mirror of PickStrongestTarget: the side with the lowest summed power, first on ties,
        /// then a random living stack of it.
        /// </summary>
        CreatureStack PickWeakestTarget()
        {
            BattlePlayerBase player = null;

            int ourPower = int.MaxValue;

            List<BattlePlayerBase> all = BattleScene.current.players;

            for (int i = 0, size = all.Count; i < size; i++)
            {
                BattlePlayerBase pl = all[i];
                if (!CheckPlayer(pl)) continue;
                if (pl.aliveArmy.Count == 0) continue;

                int power = 0;
                for (int j = 0, count = pl.aliveArmy.Count; j < count; j++)
                {
                    power += pl.aliveArmy[j].power;
                }

                if (player == null || power < ourPower)
                {
                    ourPower = power;
                    player = pl;
                }
            }

            if (player == null && _prevTarget != null && CheckPlayer(_prevTarget) && _prevTarget.aliveArmy.Count > 0)
                player = _prevTarget;
            if (player == null) return null;

            _prevTarget = player;

            BattleScene scene = BattleScene.current;

            int index;
            if (player.aliveArmy.Count == 1)
            {
                index = 0;
            }
            else index = scene.random.Range(0, player.aliveArmy.Count);

            return player.aliveArmy[index];
        }

        /// <summary>
        /// With needChange the side is chosen the same way PickRandomTarget chooses it; without it
        /// the last targeted side is kept, so _prevTarget must already be set. The returned stack
        /// is the one with the most total hit points, the first on ties, or null when no stack has
        /// any.
        /// </summary>
        CreatureStack PickMaxHPTarget(bool needChange)
        {
            if (needChange)
            {
                int count = 0;
                List<BattlePlayerBase> players = BattleScene.current.players;
                for (int i = 0, size = players.Count; i < size; i++)
                {
                    BattlePlayerBase player = players[i];
                    if (player == _prevTarget) continue;
                    if (!CheckPlayer(player)) continue;
                    if (player.aliveArmy.Count == 0) continue;

                    count++;
                }

                if (count == 0 && _prevTarget != null && CheckPlayer(_prevTarget) && _prevTarget.aliveArmy.Count > 0)
                {
                    count = 1;
                    _prevTarget = null;
                }

                if (count > 0)
                {
                    int index;
                    if (count == 1)
                    {
                        index = 0;
                    }
                    else index = BattleScene.current.random.Range(0, count);

                    for (int i = 0, size = players.Count; i < size; i++)
                    {
                        BattlePlayerBase player = players[i];
                        if (player == _prevTarget) continue;
                        if (!CheckPlayer(player)) continue;
                        if (player.aliveArmy.Count == 0) continue;

                        if (index == 0)
                        {
                            _prevTarget = player;
                            break;
                        }
                        else index--;
                    }
                }
            }

            List<CreatureStack> myList = _prevTarget.aliveArmy;

            int value = 0;
            CreatureStack result = null;

            for (int i = 0, count = myList.Count; i < count; i++)
            {
                CreatureStack stack = myList[i];
                if (value < stack.totalHitPoints)
                {
                    result = stack;
                    value = stack.totalHitPoints;
                }
            }

            return result;
        }

        /// <summary>
        /// The side with the lowest summed hit points of living stacks wins, the first on ties; for
        /// example sides with 500 and 800 pick the first. Index starts at 0, so that side is used
        /// when no side is eligible.
        /// </summary>
        CreatureStack PickInitialTarget()
        {
            int minValue = int.MaxValue;
            int index = 0;

            List<BattlePlayerBase> players = BattleScene.current.players;

            for (int i = 0, size = players.Count; i < size; i++)
            {
                BattlePlayerBase player = players[i];
                if (!CheckPlayer(player)) continue;

                List<CreatureStack> myList2 = player.aliveArmy;
                int count = 0;
                for (int j = 0, size2 = myList2.Count; j < size2; j++)
                {
                    count += myList2[j].totalHitPoints;
                }
                if (count < minValue)
                {
                    index = i;
                    minValue = count;
                }
            }

            List<CreatureStack> myList = players[index].aliveArmy;

            int value = 0;
            CreatureStack result = null;

            for (int i = 0, count = myList.Count; i < count; i++)
            {
                CreatureStack stack = myList[i];
                if (value < stack.totalHitPoints)
                {
                    result = stack;
                    value = stack.totalHitPoints;
                }
            }

            _prevTarget = players[index];

            return result;
        }

        #endregion

        /// <summary>
        /// With the defaults: round 25 records the total hit points, round 26 finds no drop (count
        /// 1), and round 27 finds none again (count 2) and activates, firing the same round. Any
        /// drop lowers the recorded total and resets the count. After that Fire runs every 5 rounds
        /// (27, 32, 37 and so on), and from round 100 activation happens without any check. Returns
        /// null when nothing is to run this round.
        /// </summary>
        protected override IEnumerator OnStartRound()
        {
            if (!isActivated)
            {
                int round = BattleScene.current.currentRound;
                if (round >= roundsBeforeForced)
                {
                    isActivated = true;
                }
                else if (round >= roundsBeforeCheck)
                {
                    int total = 0;
                    List<BattlePlayerBase> players = BattleScene.current.players;
                    for (var i = 0; i < players.Count; i++)
                    {
                        BattlePlayerBase player = players[i];
                        if (!CheckPlayer(player)) continue;

                        List<CreatureStack> myList = player.aliveArmy;
                        for (int j = 0; j < myList.Count; j++)
                        {
                            CreatureStack stack = myList[j];
                            total += stack.totalHitPoints;
                        }
                    }
                    if (roundsWithoutDecrease <= 0) isActivated = true;
                    else
                    {
                        if (!_totalHp.HasValue)
                        {
                            _totalHp = total;
                        }
                        else if (total < _totalHp.Value)
                        {
                            _totalHp = total;
                            _roundsWithoutDecrease = 0;
                        }
                        else
                        {
                            _roundsWithoutDecrease++;
                            if (_roundsWithoutDecrease >= roundsWithoutDecrease)
                                isActivated = true;
                        }

                    }
                }
            }

            if (isActivated)
            {
                _turnsLeft--;
                if (_turnsLeft <= 0)
                {
                    _turnsLeft = period;
                    return Fire();
                }
            }

            return null;
        }

        /// <summary>
        /// Damage is fixed, with equal min and max and no critical chance; base 100, 20 per level
        /// and level 3 give 160.
        /// </summary>
        public ActionDamage GetDamage()
        {
            int value = _damageBaseValue + level * _damagePerLevelValue;
            return new ActionDamage
            {
                type = _damageType,
                criticalPercent = 0,
                flags = _damageFlags,
                minValue = value,
                maxValue = value,
            };
        }
    }
}
