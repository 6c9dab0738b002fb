/*
 * A spell that hits up to maxTargets randomly chosen alive creatures passing its side and type
 * filters, with no tile picked by the player. IsAvailable and GetTargets share AppliesTo, so the
 * spell is offered only when at least one creature qualifies. The tiles it returns, ordered by
 * initiative, are what the multi-target base class plays and applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalteNex;


namespace BravelandOnline {
    public class CompositeRandomTargetedSpell : CompositeMultiTargetedSpell {
        public int maxTargets = 1;

        public ActionTargetSide targetSide;

        public CreatureMetadata[] targetTypes;

        public override bool IsAvailable() {
            if (this.targetSide == ActionTargetSide.None) {
                return false;
            }
            if (!base.IsAvailable()) {
                return false;
            }
            foreach (CreatureStack creature in SingletonBehaviour<BattleScene>.current.aliveCreatures) {
                if (this.AppliesTo(creature)) {
                    return true;
                }
            }
            return false;
        }

        public override bool RequiresTargeting() {
            return false;
        }

        protected override void GetTargets(List<FieldTile> list) {
            if (this.targetSide == ActionTargetSide.None) {
                return;
            }
            foreach (CreatureStack creature in SingletonBehaviour<BattleScene>.current.aliveCreatures) {
                if (this.AppliesTo(creature)) {
                    list.Add(creature.tile);
                }
            }
            // Targets are sorted by initiative first, so the tiles left after random removal keep
            // that order.
            list.Sort((a, b) => BattleScene.CompareCreatureInitiative(a.creature, b.creature));
            // Random entries are removed using the battle's random source until maxTargets remain.
            // For example, 5 matches with maxTargets 2 need three removals, and a maxTargets of 0
            // or less empties the list.
            while ((list.Count > 0) && (list.Count > this.maxTargets)) {
                list.RemoveAt(SingletonBehaviour<BattleScene>.current.random.Range(0, list.Count));
            }
        }

        private bool AppliesTo(CreatureStack c) {
            // In a raid boss battle, only creatures on the Enemy side can be hit, whatever
            // targetSide says.
            if ((c.player.side == PlayerSide.Neutral) || (SingletonBehaviour<BattleScene>.current.isRaidbossBattle && (c.player.side != PlayerSide.Enemy))) {
                return false;
            }
            // Ally and enemy are decided only by comparing player sides, not through BattleScene's
            // ally checks.
            if ((this.targetSide == ActionTargetSide.Ally) && (c.player.side != this.player.side)) {
                return false;
            }
            if ((this.targetSide == ActionTargetSide.Enemy) && (c.player.side == this.player.side)) {
                return false;
            }
            // A non-empty targetTypes array requires a class name match, while a null or empty
            // array accepts any creature.
            if ((this.targetTypes != null) && (this.targetTypes.Length > 0)) {
                foreach (CreatureMetadata creatureMetadata in this.targetTypes) {
                    if (c.creature.metadata.className == creatureMetadata.className) {
                        return true;
                    }
                }
                return false;
            }
            return true;
        }
    }
}
