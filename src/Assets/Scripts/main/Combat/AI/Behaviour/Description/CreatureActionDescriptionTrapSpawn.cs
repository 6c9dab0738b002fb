/*
 * Fills a trap-spawning action's description with the trap prototype's damage, scaled by stack
 * size, and with the placement proximity.
 */
using System;

public class CreatureActionDescriptionTrapSpawn : CreatureActionDescription {
    public ActionTargetedSpawnTrap action;

    public ActionTargetingProximityCurrent actionPlace;

    public string template;

    public string range;

    public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
        if (!String.IsNullOrEmpty(this.template) && this.action != null) {
            // Count is 1 without a stack. For example, trap damage 2 to 3 for 6 creatures gives
            // "12-18", and equal bounds give one number.
            int count = stack ? stack.count : 1;
            if (this.action.trapPrototype.damage.minValue == this.action.trapPrototype.damage.maxValue) {
                description = description.Replace(this.template, (this.action.trapPrototype.damage.minValue * count).ToString());
            } else {
                description = description.Replace(this.template, String.Format("{0}-{1}", this.action.trapPrototype.damage.minValue * count, this.action.trapPrototype.damage.maxValue * count));
            }
        }
        // Proximity is read from actionPlace directly, so actionPlace must be assigned whenever
        // range is set.
        if (!String.IsNullOrEmpty(this.range)) {
            description = description.Replace(this.range, this.actionPlace.proximity.ToString());
        }
        return description;
    }
}
