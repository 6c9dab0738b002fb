// One application of a CreatureStackEffect: it counts its turns and tells when it is over.
public abstract class CreatureStackEffectCookie
{
    public CreatureStackEffect effect;
    public CreatureStackEffectIndication indication;
    // The player who applied it and how many creatures did.
    public BattlePlayerBase player;
    public int count;

    public abstract string id { get; }

    public abstract void OnNewTurn();

    public abstract bool IsOver();

    public virtual void OnAdded()
    {
    }

    public virtual void OnRemoved()
    {
    }
}
