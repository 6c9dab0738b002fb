/*
 * Swaps the template token for the placement targeting's range, returning the text untouched when
 * either the action or the token is missing.
 */
using System;

public class CreatureActionDescriptionTeleport : CreatureActionDescription {
    public ActionTargetingPlaceCreature action;

    public string template;

    public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
        return ((this.action == null) || String.IsNullOrEmpty(this.template)) ? description : description.Replace(this.template, this.action.range.ToString());
    }
}
