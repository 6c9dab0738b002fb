/*
 * Replaces the range token with the placement targeting's range, leaving the text as is when the
 * token is empty or no targeting is linked.
 */
using System;

public class CreatureActionDescriptionTargetingPlaceCreature : CreatureActionDescription {
    public string range;

    public ActionTargetingPlaceCreature action;

    public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
        if (!String.IsNullOrEmpty(this.range) && this.action != null) {
            description = description.Replace(this.range, this.action.range.ToString());
        }
        return description;
    }
}
