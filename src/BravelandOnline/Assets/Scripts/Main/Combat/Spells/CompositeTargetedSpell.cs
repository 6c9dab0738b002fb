/*
 * A targeted spell whose effects come from the SpellApplicatorBase components on the same object.
 * Awake collects and orders them, and Configure passes the spell level to them. Targeting,
 * pre-animation, apply, filtering, damage and healing are then each run through all applicators in
 * that order.
 */
using System;
using BravelandOnline.Core;
using UnityEngine;


namespace BravelandOnline {
    public class CompositeTargetedSpell : TargetedSpell {
        /// <summary>
        /// Decides how FilterTarget combines applicator answers, choosing between any applicator
        /// sufficing and every applicator being needed.
        /// </summary>
        public bool needAllWorkedApplicators;

        protected SpellApplicatorBase[] _applicators;

        protected override void Awake() {
            base.Awake();
            // Each applicator is linked back to this spell as both its action and its spell.
            this._applicators = this.GetComponents<SpellApplicatorBase>();
            for (int i = 0; i < this._applicators.Length; i++) {
                this._applicators[i].action = this;
                this._applicators[i].spell = this;
            }
            // Applicators are sorted by ascending order. Array.Sort is not stable, so equal order
            // values have no fixed relative order.
            Array.Sort(this._applicators, (a, b) => a.order - b.order);
        }

        public override void Configure(IPlayerSpellData data, BattlePlayerBase player) {
            base.Configure(data, player);
            for (int i = 0; i < this._applicators.Length; i++) {
                this._applicators[i].Configure(data.level, player);
            }
            // The targeting component also receives the level when it implements ISpellComponent.
            ISpellComponent comp = this.targeting as ISpellComponent;
            if (comp != null) {
                comp.Configure(data.level, player);
            }
        }

        protected override void PreAnimate(FieldTile target) {
            base.PreAnimate(target);
            for (int i = 0; i < this._applicators.Length; i++) {
                this._applicators[i].PreAnimate(target);
            }
        }

        /// <summary>
        /// Every applicator's PreApply runs before any Apply, so no applicator applies before all
        /// have prepared.
        /// </summary>
        protected override void Apply(FieldTile target) {
            for (int i = 0; i < this._applicators.Length; i++) {
                this._applicators[i].PreApply(target);
            }
            for (int i = 0; i < this._applicators.Length; i++) {
                this._applicators[i].Apply(target);
            }
        }

        /// <summary>
        /// An empty tile gives None at once. Otherwise, when needAllWorkedApplicators is false, the
        /// first None from any applicator wins, and if none return None the last reason seen is
        /// returned. When it is true, the first non-None reason is returned, and None only when
        /// every applicator returns None. With no applicators the result is None.
        /// </summary>
        public override ActionFilterTargetReason FilterTarget(FieldTile target) {
            if (target == null || target.creature == null) {
                return ActionFilterTargetReason.None;
            }
            ActionFilterTargetReason reason = ActionFilterTargetReason.None;
            for (int i = 0; i < this._applicators.Length; i++) {
                SpellApplicatorBase app = this._applicators[i];
                ActionFilterTargetReason creatureReason = app.CanAffect(target);
                if (creatureReason == ActionFilterTargetReason.None) {
                    if (!this.needAllWorkedApplicators) {
                        return ActionFilterTargetReason.None;
                    }
                } else {
                    if (this.needAllWorkedApplicators) {
                        return creatureReason;
                    }
                    reason = creatureReason;
                }
            }
            return reason;
        }

        public override DamageInput GetDamageInput(FieldTile target) {
            DamageInput retVal;
            retVal = new DamageInput();
            // Each applicator adds its part to the same struct by reference, in applicator order.
            for (int i = 0; i < this._applicators.Length; i++) {
                this._applicators[i].SetDamageInput(ref retVal);
            }
            return retVal;
        }

        public override HealingInput GetHealingValue(FieldTile target) {
            // Healing starts at 0 in HitPointsOnly mode, so it stays that way when no applicator
            // changes it.
            HealingInput retVal = new HealingInput();
            retVal.value = 0;
            retVal.mode = CreatureStackHealing.HitPointsOnly;
            for (int i = 0; i < this._applicators.Length; i++) {
                this._applicators[i].SetHealingValue(ref retVal);
            }
            return retVal;
        }
    }
}
