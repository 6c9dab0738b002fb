/*
 * Heals like ActionHeal, but adds gainPercent to the multiplier when the target's class name is
 * listed in the "animals" creature group table. Apply and GetHealingValue repeat the same lookup,
 * so the previewed and applied amounts agree. The scaled value is truncated to an int.
 */
using System.Collections.Generic;
using UnityEngine;
using RalteNex;

public class ActionHealWithAnimalGain : ActionHeal
{
    public float gainPercent = 0.5f;

    protected override void Apply(FieldTile target)
    {
        CreatureStack creature = targetTile.creature;
        if (creature == null)
        {
            return;
        }
        float multiplier = 1f;
        List<string> animals = BravelandOnline.Core.Tables.CreatureGroups["animals"];
        for (int i = 0; i < animals.Count; i++)
        {
            string className = animals[i];
            // The bonus is added once at the first matching name; break keeps duplicate table
            // entries from stacking it.
            if (target.creature.creature.metadata.className == className)
            {
                multiplier += gainPercent;
                break;
            }
        }
        // With value 10 and gainPercent 0.5 an animal gets (int)(10 × 1.5) = 15. With value 7 it
        // gets (int)10.5 = 10, truncated toward zero. A non-animal keeps a multiplier of 1.
        creature.TakeHealing(owner, this, (int)(value * multiplier), mode, animationSequence);
        SingletonBehaviour<BattleScene>.current.AddEffect(effect, player, creature, owner.count, animationSequence);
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

    public override HealingInput GetHealingValue(FieldTile target)
    {
        // Without a creature on the tile the unscaled base value is reported.
        if (target.creature == null)
        {
            return new HealingInput { value = value, mode = mode };
        }
        float multiplier = 1f;
        List<string> animals = BravelandOnline.Core.Tables.CreatureGroups["animals"];
        for (int i = 0; i < animals.Count; i++)
        {
            if (target.creature.creature.metadata.className == animals[i])
            {
                multiplier += gainPercent;
                break;
            }
        }
        return new HealingInput { value = (int)(value * multiplier), mode = mode };
    }
}
