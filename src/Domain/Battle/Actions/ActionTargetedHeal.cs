/*
 * Heals the creature on the action's target tile with a configured amount and mode, and can also
 * play a healing effect on that tile.
 */
using UnityEngine;

public class ActionTargetedHeal : TargetedCreatureAction
{
    public HealingInput healingInput;

    public GameObject healEffectPrototype;

    public ActionTargetedHeal()
    {
    }

    protected override void Apply(FieldTile target)
    {
        // Uses targetTile rather than the parameter; with no creature there, there is no healing
        // and no effect.
        CreatureStack creature = this.targetTile.creature;
        if (creature == null)
            return;
        creature.TakeHealing(this.owner, this, this.healingInput.value, this.healingInput.mode, this.animationSequence);

        if (this.healEffectPrototype != null)
        {
            Transform parent = this.targetTile.transform;
            Vector3 pos = parent.position;
            // The effect sits at the tile's position, with its depth set 5 below the field's value
            // for that height, and it is parented to the tile.
            pos.z = this.targetTile.field.GetZForY(pos.y) - 5f;
            var effect = Instantiate(this.healEffectPrototype, pos, Quaternion.identity);
            effect.transform.parent = parent;
            this.animationSequence.Play(effect.GetComponent<AnimationBase>(), this.owner, this.targetTile);
        }
    }

    public override bool CanProvokeRetaliation(CreatureStack retaliator)
    {
        return false;
    }

    public override bool CanRetaliate()
    {
        return false;
    }

    public override HealingInput GetHealingValue(FieldTile target)
    {
        // Returns a fresh HealingInput that holds the configured value and mode.
        return new HealingInput { value = this.healingInput.value, mode = this.healingInput.mode};
    }
}
