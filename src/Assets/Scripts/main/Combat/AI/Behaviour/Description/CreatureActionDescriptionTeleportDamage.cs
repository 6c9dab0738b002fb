/*
 * Writes the teleport action's damage, multiplied by the stack's creature count, into the template
 * token. A fixed damage is written as one number and a spread as "min-max".
 */
using System;

public class CreatureActionDescriptionTeleportDamage : CreatureActionDescription {
    public ActionTeleportDragonBlack action;

    public string template;

    public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
        if ((this.action == null) || String.IsNullOrEmpty(this.template)) {
            return description;
        }
        // Without a stack, count is 1 and the base damage is shown. For example, min 3 and max 6
        // for 4 creatures gives "12-24".
        int count = stack ? stack.count : 1;
        if (this.action.damage.minValue == this.action.damage.maxValue) {
            description = description.Replace(this.template, (this.action.damage.minValue * count).ToString());
        } else {
            description = description.Replace(this.template, String.Format("{0}-{1}", this.action.damage.minValue * count, this.action.damage.maxValue * count));
        }
        return description;
    }
}
