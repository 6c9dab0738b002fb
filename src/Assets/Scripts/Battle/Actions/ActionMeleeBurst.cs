/*
 * Melee where every hitsTilBurst-th use becomes a burst, playing burstAnimation and dealing
 * burstDamage instead of damage. StartAction updates the counter before calling the base, so
 * ResolveAnimation and Apply see this attack's _burst flag. GetDamageInput and GetAverageDamage
 * test _hits + 1 to predict whether the next attack bursts. A hitsTilBurst of 0 disables bursts.
 */
using FixMath.NET;
using RalteNex;

public class ActionMeleeBurst : ActionMelee
{
    public int hitsTilBurst;
    public AnimationBase burstAnimation;
    public ActionDamage burstDamage;
    private int _hits;
    private bool _burst;

    protected override void StartAction(FieldTile target)
    {
        _burst = false;
        if (hitsTilBurst > 0)
        {
            _hits++;
            // With hitsTilBurst 3, uses 1 and 2 are normal. Use 3 bursts and subtracting brings
            // _hits back to 0, so the cycle repeats without the counter growing.
            if (_hits >= hitsTilBurst)
            {
                _hits -= hitsTilBurst;
                _burst = true;
            }
        }
        base.StartAction(target);
    }

    protected override IAnimation ResolveAnimation()
    {
        return _burst ? AnimationBase.GetAnimation(burstAnimation) : base.ResolveAnimation();
    }

    protected override void Apply(FieldTile target)
    {
        ActionDamage currentDamage = _burst ? burstDamage : damage;
        if (currentDamage.maxValue > 0)
        {
            targetTile.creature.TakeActionDamage(owner, this, currentDamage, Fix64.One, animationSequence);
        }
        if (effects != null && effects.Length > 0)
        {
            foreach (ActionEffect actionEffect in effects)
            {
                if (actionEffect.successPercent <= 0)
                {
                    continue;
                }
                // Effects at 0% or less are skipped and those at 100% or more always apply. At
                // 30%, a roll of 0.25 (25) applies and a roll of 0.4 (40) does not.
                if (actionEffect.successPercent < 100 && SingletonBehaviour<BattleScene>.current.random.value * 100f > actionEffect.successPercent)
                {
                    continue;
                }
                SingletonBehaviour<BattleScene>.current.AddEffect(actionEffect.effect, player, targetTile.creature, owner != null ? owner.count : 1, animationSequence);
            }
        }
    }

    public override DamageInput GetDamageInput(FieldTile target)
    {
        if (hitsTilBurst == 0 || _hits + 1 < hitsTilBurst)
        {
            return damage.CreateDamageInput(Fix64.One);
        }
        return burstDamage.CreateDamageInput(Fix64.One);
    }

    public override Fix64 GetAverageDamage(CreatureStack enemy)
    {
        if (hitsTilBurst == 0 || _hits + 1 < hitsTilBurst)
        {
            return base.GetAverageDamage(enemy);
        }
        DamageData data = CreatureStack.CalculateDamageData(enemy, owner, this, burstDamage, Fix64.One);
        Fix64 average = (data.minValue + data.maxValue) / (Fix64)2;
        return (Fix64.One + (Fix64)burstDamage.criticalPercent / (Fix64)100 * (Global.CriticalFactor - Fix64.One)) * average;
    }
}
