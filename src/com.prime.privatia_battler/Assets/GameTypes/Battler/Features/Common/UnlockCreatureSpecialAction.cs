/// <summary>
/// Sets a special action's locked state on initialize. This happens only when the action exists,
/// its owner is not on a known non-player side, and arenaOnly is false.
/// </summary>
public class UnlockCreatureSpecialAction : CreatureScript
{
    public ActionBase action;

    public string conditionFlag;
    public bool flagNotSet = false;
    public bool arenaOnly = false;

    public override void OnInitialize()
    {
        if (!action)
            return;

        // A missing owner or player does not stop it; only a known non-player side does.
        if (action.owner && action.owner.player && action.owner.player.side != PlayerSide.Player)
            return;

        if (arenaOnly)
            return;

        action.isLocked = GetIsLocked();
    }

    public bool GetIsLocked()
    {
        // Actions owned by other sides keep their current lock state.
        if (action.owner && action.owner.player && action.owner.player.side != PlayerSide.Player)
            return action.isLocked;

        if (arenaOnly)
            return false;
        bool enable = true;
        if (flagNotSet)
            enable = !enable;
        return !enable;
    }
}
