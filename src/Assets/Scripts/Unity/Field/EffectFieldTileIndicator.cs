/*
 * Sets a field tile indicator's arrow direction, attribute icon and animation speed in one call.
 */
using UnityEngine;

public class EffectFieldTileIndicator : FieldTileIndicator
{
    [SerializeField]
    protected PPSprite _arrowSprite;

    [SerializeField]
    protected PPSprite _iconSprite;

    [SerializeField]
    protected Animation _animation;

    public void Configure(bool up, EffectFieldTileIndicatorType type, float speed)
    {
        _arrowSprite.Play(up ? "arrow_up" : "arrow_down");
        switch (type)
        {
            case EffectFieldTileIndicatorType.Damage:
                _iconSprite.Play("attr_damage");
                break;
            case EffectFieldTileIndicatorType.Defense:
                _iconSprite.Play("attr_defense");
                break;
            case EffectFieldTileIndicatorType.Initiative:
                _iconSprite.Play("attr_initiative");
                break;
            case EffectFieldTileIndicatorType.Speed:
                _iconSprite.Play("attr_speed");
                break;
            default:
                // A type with no icon plays an empty name.
                _iconSprite.Play(string.Empty);
                break;
        }

        // Speed 1 leaves the animation states as they are; any other value is written to every
        // state, and a missing Animation is skipped.
        if (speed != 1 && _animation)
        {
            foreach (AnimationState state in _animation)
            {
                state.speed = speed;
            }
        }
    }
}
