/*
 * Percent damage bonus for the listed creatures; the filter and the creature names come from the
 * base class.
 */
using UnityEngine;
using System.Text;
using FixMath.NET;

public class CreaturesDamageItemEffect : CreaturesItemEffectBase
{
    public int value;

    private static string s_damage = "Damage";

    public override string GetDescription {
        get {
            var str = new StringBuilder();
            str.Append("+" + value.ToString() + "% " + ItemEffect.GetTitleType(s_damage));
            str.Append(" " + base.GetDescription);
            return str.ToString();
        }
    }

    public override void Affect(CreatureStack target, CreatureAttributes attributes){
        // The division is done in Fix64, so a value of 15 adds 0.15 to damageFactor instead of
        // truncating to zero.
        attributes.damageFactor += ((Fix64)value / (Fix64)100);
    }
}
