/*
 * Replaces the turns token with the curse effect's turns and "#X#" with the unsigned curse value
 * at the spell level times 100, so -0.25 shows "25".
 */
using System;
using UnityEngine;

public class SpellDescriptionCurse : SpellDescription {
    public SpellCurseEffectConfigurator curseConfigurator;

    public CurseEffect curseEffect;

    public string turns;

    public override string ProcessDescription(int level, int playerLevel, string description) {
        if ((this.curseEffect != null) && !String.IsNullOrEmpty(this.turns)) {
            description = description.Replace(this.turns, this.curseEffect.turns.ToString());
        }
        return description.Replace("#X#", (Mathf.Abs(this.curseConfigurator.levels[level]) * 100f).ToString());
    }
}
