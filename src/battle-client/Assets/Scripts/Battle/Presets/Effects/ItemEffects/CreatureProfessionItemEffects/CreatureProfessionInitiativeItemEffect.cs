/*
 * Adds flat initiative to stacks whose profession the base accepts.
 */
using System.Text;
using PPTech;

public class CreatureProfessionInitiativeItemEffect : CreatureProfessionItemEffectBase {

    // Fields ------------------------------------------------------------------
    static string s_initiative = "Initiative";
    public int value;

    // ItemEffect --------------------------------------------------------------
    public override string GetDescription {
        get {
            StringBuilder text = new StringBuilder();
            // Unlike the percent effects, the text has no percent sign: "+value ", then the
            // initiative title and the base text.
            text.Append("+" + value.ToString() + " " + GetTitleType(s_initiative));
            text.Append(" " + base.GetDescription);
            return text.ToString();
        }
    }

    // CreatureStackEffect -----------------------------------------------------
    public override void Affect(CreatureStack target, CreatureAttributes attributes) {
        // Value 3 raises initiative from 8 to 11.
        attributes.initiative += value;
    }
}
