/*
 * Normal melee hit followed by a fear roll on a surviving target. The chance comes from fearProbs
 * indexed by the target's level minus one, so level 1 uses entry 0. The animation and indicator
 * are shown only when ActionMeleeFear.ApplyFear reports success.
 */
using RalteNex;
public class ActionMeleeCustomFear : ActionMelee
{
    public const string FearedKey = "IsFeared";
    public AnimationBase fearAnimation;
    public FieldTileIndicator fearIndicator;
    public FearProbability[] fearProbs;

    protected override void Apply(FieldTile target)
    {
        base.Apply(target);
        CreatureStack creature = target.creature;
        if (creature == null || creature.isDead)
        {
            return;
        }
        float probability = fearProbs[creature.creature.metadata.level - 1].prob;
        // A probability of 0 never fears. Otherwise fear needs a roll not above it, e.g. 0.3
        // succeeds for rolls up to 0.3.
        if (probability == 0f || SingletonBehaviour<BattleScene>.current.random.value > probability)
        {
            return;
        }
        if (!ActionMeleeFear.ApplyFear(target.creature, owner))
        {
            return;
        }
        AnimationBase animation = AnimationBase.GetAnimation(fearAnimation);
        if (animation != null)
        {
            animationSequence.Play(animation, owner, target);
        }
        if (fearIndicator != null)
        {
            FieldTileIndicator indicator = UnityEngine.Object.Instantiate(fearIndicator);
            // The indicator is placed on the target tile at the creature's visual height.
            target.AddIndicator(indicator, creature.creature.visualHeight);
        }
    }
}
