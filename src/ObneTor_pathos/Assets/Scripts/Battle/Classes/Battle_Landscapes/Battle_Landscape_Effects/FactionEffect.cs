// An effect a battle's landscape lays on the stacks of one profession; the subclasses say what it does to them.
public abstract class FactionEffect : CreatureStackEffect {

    protected readonly CreatureProfession profession;

    protected FactionEffect(CreatureProfession profession) {
        this.profession = profession;
    }

    public override string id {
        get { return GetType().Name + "." + profession; }
    }
}
