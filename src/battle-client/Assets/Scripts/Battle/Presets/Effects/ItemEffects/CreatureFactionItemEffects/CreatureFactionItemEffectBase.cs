/*
 * Restricts item effects to stacks whose creature faction appears in a configured array, and
 * describes that array as localized text that subclasses append to their own.
 */
using System.Text;
using PPTech;
using RalteNex;

public class CreatureFactionItemEffectBase : ItemEffect {

    // Fields ------------------------------------------------------------------
    public CreatureFaction[] faction;

    // ItemEffect --------------------------------------------------------------
    public override string GetDescription {
        get {
            // An array of exactly four entries is shown by the single All message instead of a
            // list.
            if (faction.Length == 4) {
                return Localization.GetMessage("CreatureFactionItemEffectBase.All");
            }
            StringBuilder text = new StringBuilder();
            text.Append(Localization.GetMessage("CreatureFactionItemEffectBase.Squads"));
            for (int optionID = 0; optionID < faction.Length; ++optionID) {
                // Each faction title, from a Factions.<name>.TitleGenitive key, is wrapped in a
                // rich-text color tag and followed by ", " except the last.
                text.Append("<color=#365f9c>" + GetTitleFaction(faction[optionID]) + "</color>");
                if (optionID < faction.Length - 1) {
                    text.Append(", ");
                }
            }
            return text.ToString();
        }
    }

    string GetTitleFaction(CreatureFaction faction) {
        return Localization.GetMessage("Factions." + faction.ToString() + ".TitleGenitive");
    }

    public override bool CanAffect(CreatureStack stack) {
        // A null or empty array accepts no stack.
        if (faction == null || faction.Length == 0)
            return false;
        for (int i = 0; i < faction.Length; ++i) {
            // Any single match accepts; duplicate entries change nothing.
            if (stack.creature.metadata.faction == faction[i])
                return true;
        }
        return false;
    }
}
