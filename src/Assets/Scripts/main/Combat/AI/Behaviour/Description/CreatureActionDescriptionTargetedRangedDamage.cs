/*
 * Fills placeholder tokens in a creature action's description with numbers from the linked
 * components. The damage is multiplied by the stack size, and the targeting range and the unsigned
 * speed bonus are also filled in. Each token is replaced only when both the token and its source
 * component are set, and the text comes back unchanged when there is no action.
 */
using System;
using UnityEngine;

public class CreatureActionDescriptionTargetedRangedDamage : CreatureActionDescription {
    public ActionTargetedThrowEnemyBack action;

    public ActionTargetingThrowEnemyBack actionTargeting;

    public SpeedEffect speedEffect;

    public string template;

    public string range;

    public string speed;

    public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
        if (this.action == null) {
            return description;
        }
        // Damage is written only when maxValue is positive. Without a stack, count is 1. For
        // example, min 2 and max 5 in a stack of 10 gives "20-50", while equal min and max gives
        // one number.
        if (!String.IsNullOrEmpty(this.template) && this.action.damage.maxValue > 0) {
            int count = stack ? stack.count : 1;
            if (this.action.damage.minValue == this.action.damage.maxValue) {
                description = description.Replace(this.template, (this.action.damage.minValue * count).ToString());
            } else {
                description = description.Replace(this.template, String.Format("{0}-{1}", this.action.damage.minValue * count, this.action.damage.maxValue * count));
            }
        }
        if (this.actionTargeting != null && !String.IsNullOrEmpty(this.range)) {
            description = description.Replace(this.range, this.actionTargeting.range.ToString());
        }
        if (this.speedEffect != null && !String.IsNullOrEmpty(this.speed)) {
            // Abs drops the sign, so a bonus of -2 is written as "2".
            description = description.Replace(this.speed, Mathf.Abs(this.speedEffect.bonus).ToString());
        }
        return description;
    }
}
