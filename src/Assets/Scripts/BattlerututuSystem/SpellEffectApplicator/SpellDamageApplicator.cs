/*
 * Spell applicator that deals one fixed amount of damage, with no critical chance, to the creature
 * on the target tile. Configure fills the private ActionDamage, and both Apply and SetDamageInput
 * read it afterwards.
 */
using BravelandOnline;
using FixMath.NET;
using UnityEngine;
using RalteNex;

public class SpellDamageApplicator : SpellApplicatorBase {
    public ActionDamageType damageType;
    public SpellLevelDamageValue[] levels;
    [EnumFlag]
    public ActionDamageFlags flag;
    private ActionDamage _damage;

    public override void Configure(int level, BattlePlayerBase player) {
        _damage.type = damageType;

        _damage.flags = flag;

        // nie ma szans
        _damage.criticalPercent = 0;

        if (levels != null && levels.Length > 0) {
            level = Mathf.Clamp(level, 0, levels.Length - 1);
            // Damage grows with the caster's level: baseValue 10 and perLevelValue 3 at player
            // level 4 give 22. That value is stored as both min and max, so the damage has no
            // spread.
            int dmg = levels[level].baseValue + levels[level].perLevelValue * player.level;
            _damage.minValue = _damage.maxValue = dmg;
        }
    }

    public override void Apply(FieldTile target) {
        var targetStack = target.creature;
        if (!targetStack || targetStack.isDead) {
            return;
        }

        targetStack.TakeActionDamage(null, spell, _damage, Fix64.One, spell.animationSequence);
    }

    public override void SetDamageInput(ref DamageInput input) {
        input = _damage.CreateDamageInput(Fix64.One);
    }
}
