/*
 * A spell that hits every alive creature passing its side and type filters, with no tile chosen by
 * the player. IsAvailable and GetTargets share AppliesTo, so the spell is offered only when at
 * least one creature would be hit. The tile list it fills is what the multi-target base class
 * plays and applies.
 */
using System.Collections.Generic;
using RalteNex;


namespace BravelandOnline {
    public class CompositeAllTargetedSpell : CompositeMultiTargetedSpell {
        public ActionTargetSide targetSide;

        public CreatureMetadata[] targetTypes;

        /// <summary>
        /// Overwritten with the found count on each GetTargets call, so the trimming loop there
        /// never removes anything.
        /// </summary>
        private int maxTargets = 1;

        public override bool IsAvailable() {
            // A spell with no side set is never available and never finds targets.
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
            // Because maxTargets equals the list size, every matching creature's tile is kept, in
            // aliveCreatures order.
            this.maxTargets = list.Count;
            while ((list.Count > 0) && (list.Count > this.maxTargets)) {
                list.RemoveAt(SingletonBehaviour<BattleScene>.current.random.Range(0, list.Count));
            }
        }

        /// <summary>
        /// Rejects neutral creatures. It then checks ally or enemy standing relative to this
        /// spell's player through BattleScene. When targetTypes is non-empty, the creature's class
        /// name must match one entry; an empty or null array accepts any class.
        /// </summary>
        private bool AppliesTo(CreatureStack c) {
            if (c.player.side == PlayerSide.Neutral) {
                return false;
            }
            if ((this.targetSide == ActionTargetSide.Ally) && !SingletonBehaviour<BattleScene>.current.IsAlly(null, this.player, c, c.player)) {
                return false;
            }
            if ((this.targetSide == ActionTargetSide.Enemy) && !SingletonBehaviour<BattleScene>.current.IsEnemy(null, this.player, c, c.player)) {
                return false;
            }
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
