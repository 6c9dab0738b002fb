/*
 * Holds the spell data structs and the code that turns them into creature-stack effects. An
 * ActionEffect pairs an effect builder with a failure chance and an optional animation. The
 * extension methods can roll and apply it in one step (TryApply, Apply), or split the work:
 * PreAnimate rolls the chance and plays the animation, and returns an ActionEffectApplyData. That
 * value's Apply later adds the effect through BattleScene.current.AddEffect. ActionDamage is
 * copied into a DamageInput together with a caller-supplied scaling factor.
 */
using BravelandOnline;
using FixMath.NET;
using UnityEngine;
using RalteNex;

#region structs
[System.Serializable]
public struct ActionEffect {
    public CreatureStackEffectBuilder effect;
    /// <summary>
    /// Chance that the effect is refused; successPercent is 100 minus this value, so a setting of
    /// 30 gives a 70 percent success roll.
    /// </summary>
    [Range(0, 100)]
    public int failurePercent;
    public int successPercent {
        get { return 100 - failurePercent; }
    }
    public AnimationBase applyAnimation;
}

/// <summary>
/// Result of PreAnimate: whether the roll succeeded, and the builder to apply later. A default
/// value has apply false, so Apply on it does nothing and returns null.
/// </summary>
public struct ActionEffectApplyData {
    public bool apply;
    public CreatureStackEffectBuilder effect;

    public CreatureStackEffect Apply(BattlePlayerBase player, CreatureStack target, int count, AnimationSequence animationSequence) {
        if (!apply) {
            return null;
        }

        return BattleScene.current.AddEffect(effect, player, target, count, animationSequence);
    }
}

public static class CreatureActionExtensions {
    /// <summary>
    /// Each effect is rolled and applied on its own through TryApply, and the results are
    /// discarded; a null array does nothing.
    /// </summary>
    public static void Apply(this ActionEffect[] e, BattlePlayerBase player, CreatureStack target, int count, AnimationSequence animationSequence) {
        if (e == null) {
            return;
        }

        for (int i = 0; i < e.Length; i++) {
            CreatureStackEffect creatureEffect;
            TryApply(e[i], player, target, count, animationSequence, out creatureEffect);
        }
    }

    public static void Apply(this ActionEffectApplyData[] e, BattlePlayerBase player, CreatureStack target, int count, AnimationSequence animationSequence) {
        if (e == null) {
            return;
        }

        for (int i = 0; i < e.Length; i++) {
            e[i].Apply(player, target, count, animationSequence);
        }
    }

    public static CreatureStackEffect Apply(this ActionEffect e, BattlePlayerBase player, CreatureStack target, int count, AnimationSequence animationSequence) {
        CreatureStackEffect creatureEffect;
        if (!TryApply(e, player, target, count, animationSequence, out creatureEffect)) {
            return null;
        }
        return creatureEffect;
    }

    /// <summary>
    /// Same gate as TryApply but without the random roll. The builder must exist and accept the
    /// target, and every effect already on the target must return None from CheckIncomingEffect;
    /// the first other reason rejects the effect.
    /// </summary>
    public static bool CanApply(this ActionEffect e, CreatureStack target) {
        if (!e.effect || (e.effect && !e.effect.CanAffect(target))) {
            return false;
        }

        if (target && target.hasEffects) {
            for (int i = 0; i < target.effects.Count; i++) {
                var reason = target.effects[i].CheckIncomingEffect(e.effect);
                if (reason != ActionFilterTargetReason.None) {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// animuj ale jeszcze nie aplikuj efektu
    /// </summary>
    public static ActionEffectApplyData PreAnimate(this ActionEffect e, CreatureStack target, AnimationSequence animationSequence) {
        // Rejects when CanApply fails or success is 0 percent; at 100 percent the roll is skipped.
        // Otherwise a draw times 100 above successPercent fails: with failurePercent 25, a draw of
        // 0.8 gives 80, which is above 75, so no effect is applied.
        if (!e.CanApply(target) ||
            e.successPercent <= 0 ||
            (e.successPercent < 100 && BattleScene.current.random.value * 100f > e.successPercent)) {
            return new ActionEffectApplyData { apply = false };
        }
        // The animation plays here, before the effect exists; ApplyUnconditionally instead plays
        // it only after AddEffect returns an effect.
        if (animationSequence != null && e.applyAnimation) {
            var anim = AnimationBase.GetAnimation(e.applyAnimation);
            animationSequence.Play(anim, target, target.tile);
        }
        return new ActionEffectApplyData { apply = true, effect = e.effect };
    }
    
    public static ActionEffectApplyData[] PreAnimate(this ActionEffect[] e, CreatureStack target, AnimationSequence animationSequence) {
        // Returns null for null or empty input; the Apply extension on ActionEffectApplyData[]
        // accepts that null and does nothing.
        if (e == null || e.Length == 0) {
            return null;
        }

        var result = new ActionEffectApplyData[e.Length];
        for (int i = 0; i < e.Length; i++) {
            result[i] = e[i].PreAnimate(target, animationSequence);
        }
        return result;
    }
    
    /// <summary>
    /// Rolls the success chance before checking the target's existing effects, then hands off to
    /// ApplyUnconditionally. Returns true only when a non-null effect comes back.
    /// </summary>
    public static bool TryApply(this ActionEffect e,  BattlePlayerBase player, CreatureStack target, int count, AnimationSequence animationSequence, out CreatureStackEffect effect) {
        if (!e.effect || (e.effect && !e.effect.CanAffect(target) ||
                          e.successPercent <= 0 ||
                          (e.successPercent < 100 && BattleScene.current.random.value * 100f > e.successPercent))) {
            effect = null;
            return false;
        }

        if (target && target.hasEffects) {
            for (int i = 0; i < target.effects.Count; i++) {
                var reason = target.effects[i].CheckIncomingEffect(e.effect);
                if (reason != ActionFilterTargetReason.None) {
                    effect = null;
                    return false;
                }
            }
        }

        return (effect = e.ApplyUnconditionally(player, target, count, animationSequence)) != null;
    }

    public static CreatureStackEffect ApplyUnconditionally(this ActionEffect e, BattlePlayerBase player, CreatureStack target, int count, AnimationSequence animationSequence) {
        // Skips the chance roll and the existing-effect filters; only a missing builder, a null
        // target, or a count of zero or less stops it.
        if (!e.effect || target == null || count <= 0) {
            return null;
        }

        var result = BattleScene.current.AddEffect(e.effect, player, target, count, animationSequence);
        if (result == null) {
            return null;
        }

        if (animationSequence != null && e.applyAnimation) {
            var anim = AnimationBase.GetAnimation(e.applyAnimation);
            animationSequence.Play(anim, target, target.tile);
        }
        return result;
    }
}

[System.Serializable]
public struct ActionDamage {
    public ActionDamageType type;
    public int minValue;
    public int maxValue;
    public int criticalPercent; // 0-100
    [EnumFlag]
    public ActionDamageFlags flags;

    /// <summary>
    /// Copies every field and adds damageFactor, the multiplier chosen by the caller; the spell
    /// applicators here pass Fix64.One.
    /// </summary>
    public DamageInput CreateDamageInput(Fix64 damageFactor) {
        return new DamageInput{
            type = type,
            minValue = minValue,
            maxValue = maxValue,
            criticalPercent = criticalPercent,
            flags = flags,
            damageFactor = damageFactor
        };
    }
}
#endregion
