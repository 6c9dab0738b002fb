/*
 * Brings a dead stack back once with a share of its starting count, plays a resurrection animation
 * and stops the revived stack from retaliating until the next creature's turn. OnDeath performs
 * the revival as a coroutine and registers this script as an effect builder, so the scene creates
 * the Effect that adds to cantRetaliate. OnNextCreatureTurn removes that effect again. The
 * _resurrected flag limits each script to a single revival.
 */
using FixMath.NET;
using LitJson;
using System.Collections;
using UnityEngine;
using RalteNex;

public class ResurrectOnDeath : CreatureScript, ICreatureStackEffectBuilder
{
    /// <summary>
    /// Set after the first revival, so later deaths of the same stack are not handled.
    /// </summary>
    bool _resurrected;
    /// <summary>
    /// The handle returned by the scene, kept so that the retaliation block can be removed later.
    /// </summary>
    CreatureStackEffect _effect;

    /// <summary>Factor of the restored creature count to its initial value.</summary>
    public float factor = 0.5f;
    public AnimationBase resurrectAnimation;

    class Effect : CreatureStackEffect
    {
        public override string id
        {
            get { return null; }
        }

        public override bool isActive
        {
            get { return true; }
        }

        public override CreatureStackEffectType type
        {
            get { return CreatureStackEffectType.Mechanics; }
        }

        public override CreatureStackEffectIndication GetIndication()
        {
            return CreatureStackEffectIndication.None;
        }

        public override void Affect(CreatureAttributes attributes)
        {
            // Adds one to the cantRetaliate counter rather than setting it, so other sources of
            // the block stay counted.
            attributes.custom["cantRetaliate"] = (JValue)(((JValue)attributes.custom).Int("cantRetaliate") + 1);
        }
    }

    public override void OnNextCreatureTurn(CreatureStack creature)
    {
        if (_effect != null)
        {
            SingletonBehaviour<BattleScene>.current.RemoveEffect(_effect);
            _effect = null;
        }
    }

    public override IEnumerator OnDeath(CreatureStack killer, BattlePlayerBase killerPlayer)
    {
        if (_resurrected || this.stack.isPhantom)
            yield break;

        // When the creature faces the same way as the killer's side, it is mirrored for the
        // animation and mirrored back at the end.
        bool needChange = killerPlayer != null && (creature.isLookingLeft == killerPlayer.lookLeft);
        if (needChange)
        {
            this.creature.transform.localScale = new Vector3(
                -this.creature.transform.localScale.x,
                this.creature.transform.localScale.y,
                this.creature.transform.localScale.z
                );
        }

        CreatureStack stack = creature.stack;
        // Rounded in Fix64, so a start count of 10 with a factor of 0.3 gives 3. A result of 0
        // ends the coroutine without any revival.
        int newCount = (int)(long)Fix64.Round((Fix64)(long)stack.startCount * Utilities.ToFix64(factor));

        if (newCount <= 0)
            yield break;

        if (!stack.Resurrect(newCount))
            yield break;

        preventAfterDeath = true;

        // Removes any earlier retaliation block before adding a new one, so at most one is held.
        if (_effect != null)
        {
            SingletonBehaviour<BattleScene>.current.RemoveEffect(_effect);
            _effect = null;
        }

        var aniSeq = AnimationSequence.Acquire();
        // The scene builds the effect from this script through the interface methods, and
        // CanAffect limits it to this stack.
        _effect = SingletonBehaviour<BattleScene>.current.AddEffect(this, stack.player, stack, 1, aniSeq);
        _resurrected = true;

        var ani = AnimationBase.GetAnimation(resurrectAnimation);
        if (ani)
            aniSeq.Play(ani, stack, stack.tile);

        // Waits frame by frame until the sequence finishes, then releases it and returns the
        // creature to idle.
        while (!aniSeq.CheckFinished())
            yield return null;

        aniSeq.Release();

        stack.creature.SetIdle();

        if (needChange)
        {
            this.creature.transform.localScale = new Vector3(
                -this.creature.transform.localScale.x,
                this.creature.transform.localScale.y,
                this.creature.transform.localScale.z
                );
        }
    }

    CreatureStackEffect ICreatureStackEffectBuilder.CreateEffect()
    {
        return new Effect();
    }

    CreatureStackEffectCookie ICreatureStackEffectBuilder.CreateEffectCookie()
    {
        // No cookie is needed, because the effect is removed through OnNextCreatureTurn.
        return null;
    }

    bool ICreatureStackEffectBuilder.CanAffect(CreatureStack stack)
    {
        return stack == this.stack;
    }
}
