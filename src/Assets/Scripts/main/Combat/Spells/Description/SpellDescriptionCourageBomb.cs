/*
 * Needs both tokens. template0 gets the splash damage, baseValue plus perLevelValue times the
 * player level. template1 gets the share passed to neighbours as a rounded percentage, so 0.3
 * gives "30".
 */
using System;
using UnityEngine;

public class SpellDescriptionCourageBomb : SpellDescription {
    public SpellSplashDamageApplicator damageApplicator;

    public string template0;

    public string template1;

    public override string ProcessDescription(int level, int playerLevel, string description) {
        if (String.IsNullOrEmpty(this.template1) || String.IsNullOrEmpty(this.template0)) {
            return description;
        }
        int damageApplicator = this.damageApplicator.levels[level].baseValue + this.damageApplicator.levels[level].perLevelValue * playerLevel;
        description = description.Replace(this.template0, damageApplicator.ToString());
        description = description.Replace(this.template1, Mathf.RoundToInt(this.damageApplicator.percentToNeighbours * 100f).ToString());
        return description;
    }
}
