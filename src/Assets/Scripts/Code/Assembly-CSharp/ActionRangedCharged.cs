/*
 * Ranged action with a charged variant. When used at range while a charge effect is held,
 * StartAction marks the shot as charged, and the shot then uses chargedAnimation, chargedDamage
 * scaled by chargedApplyCount, and chargedEffects. FinishAction removes the charge effect from the
 * battle and clears the reference, so the next shot is normal until a new charge is set.
 * GetDamageInput and GetAverageDamage repeat the damage selection for previews and estimates.
 */
using FixMath.NET;
using RalteNex;

public class ActionRangedCharged : ActionRanged
{
	public AnimationBase chargedAnimation;

	public ActionDamage chargedDamage;

	public ActionEffect[] chargedEffects;

	/// <summary>
	/// Multiplier applied to both ends of chargedDamage; for example, 3 turns a 2–4 range into
	/// 6–12.
	/// </summary>
	public int chargedApplyCount = 1;

	public CreatureStackEffect charge;

	private bool _charged;

	protected override void StartAction(FieldTile target)
	{
		// Decided once per action and read by ResolveAnimation, Apply and FinishAction; a shot
		// inside proximity is never charged.
		this._charged = (!this.inProximity && this.charge != null);
		base.StartAction(target);
	}

	protected override IAnimation ResolveAnimation()
	{
		if (this._charged && this.chargedAnimation != null)
		{
			AnimationBase animation = AnimationBase.GetAnimation(this.chargedAnimation);
			if (animation != null)
			{
				return animation;
			}
		}
		return base.ResolveAnimation();
	}

	protected override void Apply(FieldTile target)
	{
		ActionDamage actionDamage = (!this._charged) ? this.damage : this.chargedDamage;
		ActionEffect[] array = (!this._charged) ? this.effects : this.chargedEffects;
		if (this._charged)
		{
			actionDamage.minValue *= this.chargedApplyCount;
			actionDamage.maxValue *= this.chargedApplyCount;
		}
		if (actionDamage.maxValue > 0 && this.targetTile != null && this.targetTile.creature != null)
		{
			// The factor is halved beyond rangeAccurate, and inside proximity it is replaced
			// entirely by proximityDamageFactor, so proximity overrides the range penalty.
			Fix64 one = Fix64.One;
			if (this.owner != null && this.rangeAccurate > 0)
			{
				int distance = SingletonBehaviour<BattleScene>.current.GetDistance(this.owner.tile.tileX, this.owner.tile.tileY, this.targetTile.tileX, this.targetTile.tileY, null);
				if (distance > this.rangeAccurate)
				{
					one = Fix64.One / (Fix64)2L;
				}
			}
			if (this.inProximity)
			{
				one = Utilities.ToFix64(this.proximityDamageFactor);
			}
			this.targetTile.creature.TakeActionDamage(this.owner, this, actionDamage, one, this.animationSequence);
		}
		if (array != null && array.Length > 0)
		{
			// Effects go to the target tile's creature as it stands after damage, scaled by the
			// owner's count, or by 1 without an owner.
			foreach (ActionEffect effect in array)
			{
				CreatureActionExtensions.Apply(effect, this.player, this.targetTile.creature, (!(this.owner != null)) ? 1 : this.owner.count, this.animationSequence);
			}
		}
	}

	protected override void FinishAction()
	{
		if (this._charged)
		{
			// Removing the charge here is what makes _charged false on the next StartAction.
			SingletonBehaviour<BattleScene>.current.RemoveEffect(this.charge);
			this.charge = null;
		}
		base.FinishAction();
	}

	public override Fix64 GetAverageDamage(CreatureStack enemy)
	{
		// The choice of chargedDamage here depends only on whether a charge is held.
		DamageData damageData = CreatureStack.CalculateDamageData(enemy, this.owner, this, (this.charge == null) ? this.damage : this.chargedDamage, Fix64.One);
		Fix64 y = (damageData.minValue + damageData.maxValue) / (Fix64)2L;
		if (this.charge != null)
		{
			y *= (Fix64)(long)this.chargedApplyCount;
		}
		// Expected critical multiplier is 1 + crit%/100 × (CriticalFactor − 1). For example, 20%
		// crit with CriticalFactor 2 gives 1.2 times the mean of min and max.
		return (Fix64.One + (Fix64)(long)this.damage.criticalPercent / (Fix64)100L * (Global.CriticalFactor - Fix64.One)) * y;
	}

	public override DamageInput GetDamageInput(FieldTile target)
	{
		// Same charged test as StartAction, so the preview uses the damage the shot would deal.
		bool flag = !this.inProximity && this.charge != null;
		ActionDamage actionDamage = (!flag) ? this.damage : this.chargedDamage;
		if (flag)
		{
			actionDamage.minValue *= this.chargedApplyCount;
			actionDamage.maxValue *= this.chargedApplyCount;
		}
		Fix64 one = Fix64.One;
		if (actionDamage.maxValue > 0 && target && target.creature)
		{
			if (this.owner != null && this.rangeAccurate > 0)
			{
				int distance = SingletonBehaviour<BattleScene>.current.GetDistance(this.owner.tile.tileX, this.owner.tile.tileY, target.tileX, target.tileY, null);
				if (distance > this.rangeAccurate)
				{
					one = Fix64.One / (Fix64)2L;
				}
			}
			if (this.inProximity)
			{
				one = Utilities.ToFix64(this.proximityDamageFactor);
			}
		}
		return actionDamage.CreateDamageInput(one);
	}
}
