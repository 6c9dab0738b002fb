/*
 * Heals an allied target like ActionHeal, then deals raw damage to the caster equal to damage per
 * creature in its stack, capped at the caster's total hit points minus one. The action counts as
 * unavailable while no living ally other than the caster exists. In that case the availability
 * text falls back to a localized no-targets message.
 */
using UnityEngine;
using RalteNex;

public class ActionHealMinion : ActionHeal
{
    public int damage;

    protected override void Apply(FieldTile target)
    {
        CreatureStack creature = targetTile.creature;
        if (creature == null)
        {
            return;
        }
        creature.TakeHealing(owner, this, value, mode, animationSequence);
        SingletonBehaviour<BattleScene>.current.AddEffect(effect, player, creature, owner.count, animationSequence);
        if (owner.totalHitPoints < Mathf.Min(owner.count * damage, owner.totalHitPoints - 1))
        {
            owner.TakeRawDamage(owner, this, owner.totalHitPoints - 1, false, false, animationSequence, null);
        }
        else
        {
            // Self-damage is min(count × damage, totalHitPoints − 1). For example, 5 creatures
            // with damage 4 and 30 HP take min(20, 29) = 20; with 12 HP they take min(20, 11) = 11
            // and keep 1 HP.
            owner.TakeRawDamage(owner, this, Mathf.Min(owner.count * damage, owner.totalHitPoints - 1), false, false, animationSequence, null);
        }
        if (healEffectPrototype != null)
        {
            Transform tileTransform = targetTile.transform;
            Vector3 position = tileTransform.position;
            position.z = targetTile.field.GetZForY(position.y) - 5f;
            GameObject healEffect = UnityEngine.Object.Instantiate(healEffectPrototype, position, Quaternion.identity);
            healEffect.transform.parent = tileTransform;
            animationSequence.Play(healEffect.GetComponent<AnimationBase>(), owner, targetTile);
        }
    }

    public override string GetAvailabilityDescription()
    {
        // Any reason from the base class wins; the no-targets message is used only when the base
        // returns null.
        return base.GetAvailabilityDescription() ?? RalteNex.Localization.GetMessage("ActionHealMinion.NoTargets");
    }

    public override bool IsAvailable()
    {
        return base.IsAvailable() && HasPossibleTargets();
    }

    public override bool HasAvailabilityDescription()
    {
        // The no-targets reason is offered only when off cooldown; on cooldown the base class
        // decides.
        return cooldownTurnsLeft == 0 && !HasPossibleTargets() || base.HasAvailabilityDescription();
    }

    private bool HasPossibleTargets()
    {
        // Any living creature other than the caster that IsAlly accepts counts as a target; the
        // tile being aimed at is not examined here.
        foreach (CreatureStack creature in SingletonBehaviour<BattleScene>.current.aliveCreatures)
        {
            if (owner != creature && SingletonBehaviour<BattleScene>.current.IsAlly(owner, null, creature, null))
            {
                return true;
            }
        }
        return false;
    }
}
