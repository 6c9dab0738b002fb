/*
 * Shows chargedAnimation while the action is ready. After setup, on each new turn and after each
 * use, it plays when cooldownTurnsLeft is at most 1 and charges remain; otherwise it is stopped
 * and released.
 */
using RalteNex;

public class ActionRangedChargeAnimated : ActionRanged
{
	public AnimationBase chargedAnimation;

	private AnimationBase _animation;

	public override void Initialize()
	{
		base.Initialize();
		this.Animate();
	}

	public override void NewTurn()
	{
		base.NewTurn();
		this.Animate();
	}

	public override bool Consume()
	{
		bool result = base.Consume();
		this.Animate();
		return result;
	}

	private void Animate()
	{
		if (this.cooldownTurnsLeft <= 1 && this.GetChargesLeft() != 0)
		{
			// An animation that is already playing is kept rather than restarted, so it runs once
			// per ready period.
			if (this._animation == null)
			{
				this._animation = AnimationBase.GetAnimation(this.chargedAnimation);
				if (this._animation != null)
				{
					this._animation.Play();
				}
			}
		}
		else if (this._animation != null)
		{
			this._animation.Stop();
			((object)this._animation).Release();
			this._animation = null;
		}
	}
}
