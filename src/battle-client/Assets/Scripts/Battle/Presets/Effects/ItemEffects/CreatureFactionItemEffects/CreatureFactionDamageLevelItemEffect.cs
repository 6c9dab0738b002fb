/*
 * Raises the damage factor by a whole percent for stacks of an accepted faction whose creature
 * level lies in an inclusive range.
 */
using FixMath.NET;
using PPTech;
using System.Text;
using RalteNex;

public class CreatureFactionDamageLevelItemEffect : CreatureFactionItemEffectBase {

    // Fields ------------------------------------------------------------------
    static string s_damage = "Damage";
    public int minLevel;
    public int maxLevel;
    public int value;


    // ItemEffect --------------------------------------------------------------
    public override string GetDescription {
        get {
            string level = Localization.GetMessage("Common.LevelGenitive");
            StringBuilder text = new StringBuilder();
            text.Append("+" + value.ToString() + "% " + GetTitleType(s_damage));
            text.Append(" " + base.GetDescription);
            // Equal bounds print one level, e.g. " 4 "; otherwise a range such as " 3-5 " is
            // printed. The localized level word follows either way.
            if (minLevel == maxLevel) {
                text.Append(string.Format(" {0} ", minLevel) + level);
            }
            else {
                text.Append(string.Format(" {0}-{1} ", minLevel, maxLevel) + level);
            }
            return text.ToString();
        }
    }

    public override bool CanAffect(CreatureStack stack) {
        // Both bounds are inclusive: with 3 and 5, levels 3, 4 and 5 pass; a minLevel above
        // maxLevel lets no stack pass.
        return base.CanAffect(stack)
            && minLevel <= stack.creature.metadata.level
            && (stack.creature.metadata.level <= maxLevel);
    }


    // CreatureStackEffect -----------------------------------------------------
    public override void Affect(CreatureStack target, CreatureAttributes attributes) {
        // Value 10 adds 0.1 to the damage factor.
        attributes.damageFactor += (Fix64)value / 100;
    }
}
