/*
 * Deals the script's GetDamage to a living creature on the target tile with no attacking stack. It
 * reports that same damage when a damage input is requested.
 */
using UnityEngine;

namespace BravelandOnline
{
    public class SpellArmageddonDamageApplicator : SpellApplicatorBase
    {
        public ArmageddonBattleScript script;
        
        public override void Apply(FieldTile target)
        {
            CreatureStack stack = target.creature;

            if (!stack || stack.isDead)
                return;

            stack.TakeActionDamage(null, spell, script.GetDamage(), FixMath.NET.Fix64.One, spell.animationSequence);
        }

        public override void SetDamageInput(ref DamageInput input)
        {
            input = script.GetDamage().CreateDamageInput(FixMath.NET.Fix64.One);
        }
    }
}
