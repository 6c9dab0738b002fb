/*
 * Adds flat physical, magical or combined defense to stacks the profession base accepts, and
 * builds a matching description.
 */
using System.Text;
using PPTech;

public class CreatureProfessionDefenseItemEffect : CreatureProfessionItemEffectBase {

    // Constants ---------------------------------------------------------------
    static string s_physDefense = "PhysDef";
    static string s_magDefense = "MagDef";
    static string s_defense = "Defense";

    // Fields ------------------------------------------------------------------
    public int value;
    public CreatureDefenseItemEffectType type;

    // ItemEffect --------------------------------------------------------------
    public override string GetDescription {
        get {
            StringBuilder text = new StringBuilder();
            text.Append("+" + value.ToString() + "% ");
            // Both picks the combined title, Magical the magical one, and any other type, Physical
            // included, the physical one.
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
            return text.ToString();
        }
    }

    // CreatureStackEffect -----------------------------------------------------
    public override void Affect(CreatureStack target, CreatureAttributes attributes) {
        // Both satisfies each check, so value 4 gives +4 physical and +4 magical; a type other
        // than the three adds nothing.
        if (type == CreatureDefenseItemEffectType.Physical || type == CreatureDefenseItemEffectType.Both) {
            attributes.physicalDefense += value;
        }
        if (type == CreatureDefenseItemEffectType.Magical || type == CreatureDefenseItemEffectType.Both) {
            attributes.magicalDefense += value;
        }
    }
}
