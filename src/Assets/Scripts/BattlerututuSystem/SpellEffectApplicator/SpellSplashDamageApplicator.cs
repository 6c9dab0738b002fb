/*
 * Damages the creature on the target tile and each live creature on the neighbouring tiles, with
 * neighbour damage scaled by percentToNeighbours. Configure builds the damage from the level table
 * with no critical chance. Apply does nothing if the centre tile has no live creature; otherwise
 * it hits the neighbours first and the centre last, playing the animation on each tile that is
 * hit.
 */
using BravelandOnline;
using FixMath.NET;
using UnityEngine;
using RalteNex;

public class SpellSplashDamageApplicator : SpellApplicatorBase {
    public ActionDamageType damageType;
    public AnimationBase anim;
    public bool friendlyFire;
    public SpellLevelDamageValue[] levels;
    private ActionDamage _damage;
    public float percentToNeighbours = 1f;

    public override void Configure(int level, BattlePlayerBase player) {
        _damage.type = damageType;

        // nie ma szans
        _damage.criticalPercent = 0;

        if (levels != null && levels.Length > 0) {
            level = Mathf.Clamp(level, 0, levels.Length - 1);
            int dmg = levels[level].baseValue + levels[level].perLevelValue * player.level;
            _damage.minValue = _damage.maxValue = dmg;
        }
    }

    public override void Apply(FieldTile target) {
        var stack = target.creature;
        if (!stack || stack.isDead) {
            return;
        }

        foreach (var tile in target) {
            var targetStack = tile.creature;
            // Without friendlyFire, a neighbour is skipped if it belongs to the caster or if
            // IsAlly reports it as allied to the caster.
            if (!targetStack || targetStack.isDead || (!friendlyFire && targetStack.player == spell.player)) {
                continue;
            }

            if (!friendlyFire && BattleScene.current.IsAlly(spell.owner, spell.player, targetStack, targetStack.player)) {
                continue;
            }

            // percentToNeighbours is a factor, not a percent: 0.5 halves the damage, and the
            // default of 1 hits neighbours as hard as the centre.
            targetStack.TakeActionDamage(null, spell, _damage, percentToNeighbours.ToFix64(), spell.animationSequence);
            var anim1 = AnimationBase.GetAnimation(anim);

            if (anim1) {
                spell.animationSequence.Play(anim1, spell.owner, tile);
            }
        }

        var anim2 = AnimationBase.GetAnimation(anim);
        if (anim2) {
            spell.animationSequence.Play(anim2, spell.owner, target);
        }

        // The centre creature always takes full damage, whatever friendlyFire is set to.
        stack.TakeActionDamage(null, spell, _damage, Fix64.One, spell.animationSequence);
    }

    public override void SetDamageInput(ref DamageInput input) {
        input = _damage.CreateDamageInput(Fix64.One);
    }
}
