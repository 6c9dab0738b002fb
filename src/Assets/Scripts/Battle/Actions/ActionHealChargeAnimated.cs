/// <summary>
/// Starts a charged animation when at most one cooldown turn remains and charges are not zero, and
/// stops and releases it otherwise. Readiness is re-checked after initialization, after each
/// Consume and after each new turn. _animation holds the acquired instance, so it is started only
/// once per ready period.
/// </summary>
public class ActionHealChargeAnimated : ActionHeal
{
    public AnimationBase chardedAnimation;
    private AnimationBase _animation;

    public override void Initialize()
    {
        base.Initialize();
        Animate();
    }

    public override bool Consume()
    {
        bool consumed = base.Consume();
        Animate();
        return consumed;
    }

    public override void NewTurn()
    {
        base.NewTurn();
        Animate();
    }

    private void Animate()
    {
        if (cooldownTurnsLeft <= 1 && GetChargesLeft() != 0)
        {
            if (_animation == null)
            {
                _animation = AnimationBase.GetAnimation(chardedAnimation);
                if (_animation != null)
                {
                    _animation.Play();
                }
            }
        }
        else if (_animation != null)
        {
            _animation.Stop();
            RalteNex.Extensions.Release((object)_animation);
            _animation = null;
        }
    }
}
