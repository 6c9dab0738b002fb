/*
 * Needs both tokens. factor gets the level's attack value as a rounded percentage, so 0.35 gives
 * "35". turns gets the proximity effect's turn count followed by the round word declined for that
 * count.
 */
using System;
using RalteNex;
using UnityEngine;

public class SpellDescriptionCourageCounter : SpellDescription {
    public AttackProximityEffect effect;

    public SpellAttackProximityEffectConfigurator attack;

    public string factor;

    public string turns;

    public override string ProcessDescription(int level, int playerLevel, string description) {
        if (String.IsNullOrEmpty(this.factor) || String.IsNullOrEmpty(this.turns)) {
            return description;
        }
        description = description.Replace(this.factor, Mathf.RoundToInt(this.attack.levels[level] * 100f).ToString());
        description = description.Replace(this.turns, String.Format("{0} {1}", this.effect.turns, PPText.Decline(this.effect.turns, Localization.GetMessage("Common.Round"), Localization.GetMessage("Common.RoundGenitive"), Localization.GetMessage("Common.RoundGenitivePlural"))));
        return description;
    }
}
