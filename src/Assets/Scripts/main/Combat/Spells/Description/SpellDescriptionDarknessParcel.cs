/*
 * Writes the spawn bonus, baseValue plus perLevelValue times the player level, into the template.
 * For example, 1, 1 and level 2 give 3.
 */
using System;

public class SpellDescriptionDarknessParcel : SpellDescription {
    public SpellSpawnInfernalApplicator app;

    public string template;

    public override string ProcessDescription(int level, int playerLevel, string description) {
        if (String.IsNullOrEmpty(this.template)) {
            return description;
        }
        int bonus = this.app.levels[level].baseValue + this.app.levels[level].perLevelValue * playerLevel;
        return description.Replace(this.template, bonus.ToString());
    }
}
