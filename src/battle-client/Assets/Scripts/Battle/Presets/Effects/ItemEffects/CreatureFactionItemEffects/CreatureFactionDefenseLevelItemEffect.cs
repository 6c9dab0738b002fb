/*
 * Adds flat physical, magical or combined defense to stacks of accepted factions whose level lies
 * in an inclusive range, and describes the bonus, the factions and the range.
 */
using FixMath.NET;
using PPTech;
using System.Text;
using RalteNex;

public class CreatureFactionDefenseLevelItemEffect : CreatureFactionItemEffectBase {

    // Fields ------------------------------------------------------------------
    static string s_physDefense = "PhysDef";
    static string s_magDefense = "MagDef";
    static string s_defense = "Defense";

    public int minLevel;
    public int maxLevel;
    public int value;
    public CreatureDefenseItemEffectType type;

    // ItemEffect --------------------------------------------------------------
    public override string GetDescription {
        get {
            string level = Localization.GetMessage("Common.LevelGenitive");
            StringBuilder text = new StringBuilder();
            // The text is built in order: the bonus with a percent sign, the defense title by
            // type, the base faction list, then the level or range.
            text.Append("+" + value.ToString() + "% ");
            // Any type other than Both and Magical falls to the physical title.
            if (type == CreatureDefenseItemEffectType.Both) {
                text.Append(GetTitleType(s_defense));
            }
            else if (type == CreatureDefenseItemEffectType.Magical) {
                text.Append(GetTitleType(s_magDefense));
            }
            else {
                text.Append(GetTitleType(s_physDefense));
            }
            text.Append(" " + base.GetDescription);
            // Equal bounds print one level such as " 2 "; otherwise " 2-4 " is printed, followed
            // by the localized level word.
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
        // Bounds are inclusive; a minLevel above maxLevel lets no stack pass.
        return base.CanAffect(stack)
            && minLevel <= stack.creature.metadata.level
            && (stack.creature.metadata.level <= maxLevel);
    }


    // CreatureStackEffect -----------------------------------------------------
    public override void Affect(CreatureStack target, CreatureAttributes attributes) {
        // Both satisfies each check, so value 5 raises both defenses by 5.
        if (type == CreatureDefenseItemEffectType.Physical || type == CreatureDefenseItemEffectType.Both) {
            attributes.physicalDefense += value;
        }
        if (type == CreatureDefenseItemEffectType.Magical || type == CreatureDefenseItemEffectType.Both) {
            attributes.magicalDefense += value;
        }
    }
}
