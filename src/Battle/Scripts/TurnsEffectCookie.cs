// The cookie of an effect that lasts a number of turns of its target.
public class TurnsEffectCookie : CreatureStackEffectCookie
{
    readonly string _id;
    public int turnsLeft;

    public TurnsEffectCookie(string id, int turns, CreatureStackEffectIndication indication)
    {
        _id = id;
        turnsLeft = turns;
        this.indication = indication;
    }

    public override string id
    {
        get { return _id; }
    }

    public override void OnNewTurn()
    {
        turnsLeft--;
    }

    public override bool IsOver()
    {
        return turnsLeft <= 0;
    }
}
