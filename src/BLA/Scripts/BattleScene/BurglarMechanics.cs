/*
 * Gives burglarable creatures that face burglars a two-turn initiative penalty when the script
 * starts. OnStart keeps only the players who still have a living stack from the "burglars" group.
 * It then gives the effect to every living stack from the "burglarable" group that is an enemy of
 * at least one of those players, and waits for the shared animation sequence before releasing it.
 * The class is also the effect builder: CreateEffect supplies the initiative change, and
 * CreateEffectCookie supplies the negatively marked cookie that counts turns and ends the effect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BravelandOnline
{
    // Эффект для механики "Грабители".
    public class BurglarMechanics : BattleSceneScript, ICreatureStackEffectBuilder
    {
        protected override IEnumerator OnStart()
        {
            var anim = AnimationSequence.Acquire();

            // Both groups are lists of creature class names, matched against
            // stack.creature.metadata.className below.
            var burglarables = Core.Tables.CreatureGroups["burglarable"];
            var burglars = Core.Tables.CreatureGroups["burglars"];

            // Оставляем игроков, у которых в живых остались грабители.
            var listPlayers = new List<BattlePlayerBase>(BattleScene.current.players);
            // Walks backwards so that RemoveAt does not shift players that are not yet checked.
            for (var i = listPlayers.Count - 1; i >= 0; i--)
            {
                var aliveArmy = listPlayers[i].aliveArmy;
                var found = false;
                for (var j = 0; j < aliveArmy.Count; j++)
                {
                    // The name loop below breaks only itself, so this flag stops the scan of the
                    // rest of the army once a burglar is found.
                    if (found)
                    {
                        break;
                    }
                    var stack = aliveArmy[j];
                    for (var a = 0; a < burglars.Count; a++)
                    {
                        if (stack.creature.metadata.className != burglars[a])
                        {
                            continue;
                        }
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    listPlayers.RemoveAt(i);
                }
            }

            var creatures = BattleScene.current.aliveCreatures;
            for (var i = 0; i < creatures.Count; i++)
            {
                var stack = creatures[i];
                for (var j = 0; j < burglarables.Count; j++)
                {
                    if (stack.creature.metadata.className != burglarables[j])
                    {
                        continue;
                    }
                    // The effect is added at most once per stack, even when several burglar
                    // players are its enemies.
                    for (var k = 0; k < listPlayers.Count; k++)
                    {
                        if (BattleScene.current.IsEnemy(stack, null, null, listPlayers[k]) == false)
                        {
                            continue;
                        }
                        BattleScene.current.AddEffect(this, null, stack, 1, anim);
                        break;
                    }
                    // Stops after the first matching name, so a stack cannot get the effect twice
                    // through repeated names.
                    break;
                }
            }

            // Holds the script until the animations queued by AddEffect have finished, and only
            // then releases the sequence.
            while (anim.CheckFinished() == false)
            {
                yield return null;
            }
            anim.Release();
        }

        public CreatureStackEffect CreateEffect()
        {
            return new Effect();
        }

        public CreatureStackEffectCookie CreateEffectCookie()
        {
            return new Cookie { data = this, indication = CreatureStackEffectIndication.Negative };
        }

        public bool CanAffect(CreatureStack stack)
        {
            return true;
        }

        private class Effect : CreatureStackEffect<Cookie>
        {
            public override string id { get { return "Burglary"; } }
            public override CreatureStackEffectType type { get { return CreatureStackEffectType.MechanicsHighlighted; } }

            public override void Affect(CreatureAttributes attributes)
            {
                // Each affected stack loses 2 initiative while the cookie is active.
                attributes.initiative -= 2;
            }
        }

        private class Cookie : CreatureStackEffectCookie
        {
            public BurglarMechanics data;
            public int turns;
            public int maxTurns = 2;
            public override string id { get { return "Burglary"; } }

            public override void OnNewTurn()
            {
                turns++;
            }

            /// <summary>
            /// With maxTurns 2, the effect ends once OnNewTurn has run twice: turns goes to 1, then
            /// to 2, which meets the limit.
            /// </summary>
            public override bool IsOver()
            {
                return turns >= maxTurns;
            }
        }
    }
}
