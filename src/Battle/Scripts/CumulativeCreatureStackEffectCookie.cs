// A cookie that stacks: applying the effect again adds one more instead of replacing it.
// Unless a subclass counts turns, it lasts for the rest of the battle.
public abstract class CumulativeCreatureStackEffectCookie : CreatureStackEffectCookie
{
    public override void OnNewTurn()
    {
    }

    public override bool IsOver()
    {
        return false;
    }
}
