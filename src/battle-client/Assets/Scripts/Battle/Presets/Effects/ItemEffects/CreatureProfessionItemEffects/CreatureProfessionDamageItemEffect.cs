/*
 * Raises the damage factor by a whole percent for stacks whose profession the base accepts, and
 * describes itself with the bonus.
 */
using System.Text;
using FixMath.NET;
using PPTech;

public class CreatureProfessionDamageItemEffect : CreatureProfessionItemEffectBase {

    // Fields ------------------------------------------------------------------
    static string s_damage = "Damage";
    public int value;

    // ItemEffect --------------------------------------------------------------
    public override string GetDescription {
        get {
            StringBuilder text = new StringBuilder();
            // The description reads "+value% ", then the title found for the Damage key, then the
            // base text.
            text.Append("+" + value.ToString() + "% " + GetTitleType(s_damage));
            text.Append(" " + base.GetDescription);
            return text.ToString();
        }
    }

    // CreatureStackEffect -----------------------------------------------------
    public override void Affect(CreatureStack target, CreatureAttributes attributes) {
        // Value 25 adds 0.25 to the damage factor.
        attributes.damageFactor += (Fix64)value / 100;
    }
}
