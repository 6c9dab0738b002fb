/// <summary>
/// On initialize, adds a creature action to the creature's special actions and sets the stack as
/// its owner.
/// </summary>
public class EnableCreatureSpecialAction : CreatureScript
{
    public CreatureAction action;

    public string conditionFlag;
    public bool flagNotSet = false;

    public override void OnInitialize()
    {
        bool enable = true;
        if (enable)
        {
            // An action already in the list is not added twice, and its owner is left unchanged.
            if (creature.specialActions != null && System.Array.IndexOf(creature.specialActions, action) >= 0)
                return;

            if (creature.specialActions == null)
                creature.specialActions = new CreatureAction[1] { this.action };
            else
            {
                // Grows the array by one and puts the action in the new last slot, so the existing
                // order is kept.
                System.Array.Resize(ref creature.specialActions, creature.specialActions.Length + 1);
                creature.specialActions[creature.specialActions.Length - 1] = this.action;
            }

            action.SetOwner(stack);
        }
        else
        {
            if (creature.specialActions == null)
                return;

            int index = System.Array.IndexOf(creature.specialActions, action);
            if (index < 0)
                return;

            creature.specialActions[index] = null;
        }
    }
}
