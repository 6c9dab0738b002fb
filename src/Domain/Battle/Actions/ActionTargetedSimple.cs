/// <summary>
/// Applies the configured damage and effects to the creature on the target tile; the action neither
/// retaliates nor provokes retaliation.
/// </summary>
public class ActionTargetedSimple : TargetedCreatureAction
{
    public ActionDamage damage;
    public ActionEffect[] effects;

    public ActionTargetedSimple()
    {
    }

    public override bool CanRetaliate()
    {
        return false;
    }

    public override bool CanProvokeRetaliation(CreatureStack retaliator)
    {
        return false;
    }

    protected override void Apply(FieldTile target)
    {
        CreatureStack creatureStack = this.targetTile.creature;
        if (creatureStack == null)
            return;

        // Effects are pre-animated before the damage and applied after it, scaled by the owner's
        // count.
        var preAnimatedEffects = this.effects.PreAnimate(creatureStack, this.animationSequence);

        if (this.damage.maxValue > 0)
            creatureStack.TakeActionDamage(this.owner, this, this.damage, FixMath.NET.Fix64.One, this.animationSequence);

        preAnimatedEffects.Apply(this.player, creatureStack, this.owner.count, this.animationSequence);
    }

    public override FixMath.NET.Fix64 GetAverageDamage(CreatureStack enemy)
    {
        // Expected damage is the midpoint of the minimum and maximum, scaled by 1 + critical
        // percent/100 * (CriticalFactor - 1). Example: a range of 10 to 20 gives 15; with 20
        // percent critical chance and a factor of 2, that becomes 1.2 * 15 = 18.
        DamageData dmgT = CreatureStack.CalculateDamageData(enemy, this.owner, this, this.damage, FixMath.NET.Fix64.One);
        FixMath.NET.Fix64 dmgV = (dmgT.minValue + dmgT.maxValue) / (FixMath.NET.Fix64)2L;
        dmgV =  (FixMath.NET.Fix64.One + ((FixMath.NET.Fix64) this.damage.criticalPercent / (FixMath.NET.Fix64)100L * (Global.CriticalFactor - FixMath.NET.Fix64.One))) * dmgV;
        return dmgV;
    }

    public override DamageInput GetDamageInput(FieldTile target)
    {
        return this.damage.CreateDamageInput(FixMath.NET.Fix64.One);
    }
}
