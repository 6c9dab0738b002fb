/*
 * Fills a damage spell description, returning it unchanged when the template token is empty.
 * Damage is baseValue plus perLevelValue times the player level; for example, 10, 2 and level 4
 * give 18. The unsigned speed bonus and the burn duration are added when their tokens and effects
 * are set.
 */
using System;
using UnityEngine;

public class SpellDescriptionDamage : SpellDescription {
    public SpellDamageApplicator damageConfigurator;

    public SpeedEffect speedEffect;

    public BurnEffect burnEffect;

    public string template;

    public string speed;

    public string turns;

    public override string ProcessDescription(int level, int playerLevel, string description) {
        if (String.IsNullOrEmpty(this.template)) {
            return description;
        }
        int damage = this.damageConfigurator.levels[level].baseValue + this.damageConfigurator.levels[level].perLevelValue * playerLevel;
        description = description.Replace(this.template, damage.ToString());
        if ((this.speedEffect != null) && !String.IsNullOrEmpty(this.speed)) {
            description = description.Replace(this.speed, Mathf.Abs(this.speedEffect.bonus).ToString());
        }
        if ((this.burnEffect != null) && !String.IsNullOrEmpty(this.turns)) {
            // One more than the effect's turns is written, so turns 2 shows "3".
            description = description.Replace(this.turns, (this.burnEffect.turns + 1).ToString());
        }
        return description;
    }
}
