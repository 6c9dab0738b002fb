/// <summary>
/// Lets a creature stack act as a separate battle actor that copies initiative, speed order, power
/// order and random order from a donor actor; with a null donor all four stay zero, and
/// isWaitingOrder is false either way. It expires when the stack dies. StartTurn saves the stack's
/// spent action points and its finished and waiting flags, then clears them so the stack can act
/// again, and FinishTurn writes the saved values back. Each StartTurn therefore needs a later
/// FinishTurn, or the stack keeps the cleared values.
/// </summary>
public class InstantCreatureActor : IBattleSceneActor
{
    public readonly CreatureStack stack;
    public int initiative;
    public int order;
    public int randomOrder;
    public int extraOrder;
    public bool isWaitingOrder;

    private int _actionPointsSpent;
    private bool _isWaiting;
    private bool _hasFinishedTurn;

    public InstantCreatureActor(CreatureStack creature, IBattleSceneActor initiativeDonor)
    {
        stack = creature;

        if (initiativeDonor != null)
        {
            initiative = initiativeDonor.initiative;
            order = initiativeDonor.speedOrder;
            extraOrder = initiativeDonor.powerOrder;
            randomOrder = initiativeDonor.randomOrder;
            isWaitingOrder = false;
        }
    }

    string IBattleSceneActor.name
    {
        get { return stack.creature.metadata.className; }
    }

    BattlePlayerBase IBattleSceneActor.startPlayer
    {
        get { return stack.startPlayer; }
    }

    BattlePlayerBase IBattleSceneActor.player
    {
        get { return stack.player; }
    }
    
    int IBattleSceneActor.initiative
    {
        get { return initiative; }
    }

    int IBattleSceneActor.speedOrder
    {
        get { return order; }
    }

    int IBattleSceneActor.powerOrder
    {
        get { return extraOrder; }
    }

    int IBattleSceneActor.randomOrder
    {
        get { return randomOrder; }
    }

    bool IBattleSceneActor.isWaitingOrder
    {
        get { return isWaitingOrder; }
    }

    BattleSceneActorType IBattleSceneActor.type
    {
        get { return BattleSceneActorType.InstantCreature; }
    }

    bool IBattleSceneActor.expired
    {
        get { return stack.isDead; }
    }

    void IBattleSceneActor.StartTurn()
    {
        _actionPointsSpent = stack.actionPointsSpent;
        _hasFinishedTurn = stack.hasFinishedTurn;
        _isWaiting = stack.isWaiting;

        stack.actionPointsSpent = 0;
        stack.hasFinishedTurn = false;
        stack.isWaiting = false;
    }

    void IBattleSceneActor.FinishTurn()
    {
        stack.actionPointsSpent = _actionPointsSpent;
        stack.hasFinishedTurn = _hasFinishedTurn;
        stack.isWaiting = _isWaiting;
    }
}
