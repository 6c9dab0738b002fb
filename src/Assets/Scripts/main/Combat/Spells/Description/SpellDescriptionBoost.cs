/*
 * Fills a boost spell description with the speed bonus (written with its sign, unlike "#X#"), the
 * initiative effect's turns, and for "#X#" the unsigned initiative value at the spell level. For
 * example, -2 shows "2".
 */
using System;
using UnityEngine;

public class SpellDescriptionBoost : SpellDescription {
    public SpellInitiativeEffectConfigurator initiativeConfigurator;

    public SpeedEffect speedEffect;

    public InitiativeEffect initiativeEffect;

    public string speed;

    public string turns;

    public override string ProcessDescription(int level, int playerLevel, string description) {
        if ((this.speedEffect != null) && !String.IsNullOrEmpty(this.speed)) {
            description = description.Replace(this.speed, this.speedEffect.bonus.ToString());
        }
        if ((this.initiativeEffect != null) && !String.IsNullOrEmpty(this.turns)) {
            description = description.Replace(this.turns, this.initiativeEffect.turns.ToString());
        }
        return description.Replace("#X#", Mathf.Abs(this.initiativeConfigurator.levels[level]).ToString());
    }
}
