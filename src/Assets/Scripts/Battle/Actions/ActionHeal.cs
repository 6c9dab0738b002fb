/*
 * Heals the creature on the action's target tile by a fixed value in a fixed mode. It also adds a
 * configured effect scaled by the caster's stack count, and can spawn a visual heal effect on the
 * tile. Creatures whose custom attributes set "cantHeal" are filtered as immune. ModifyTileAccent
 * and ProcessTouch both combine MarkTarget with FilterTarget: immune targets are highlighted as
 * untargetable, and touching one shows a localized alert instead of acting. Both retaliation
 * checks return false.
 */
using LitJson;
using UnityEngine;
using RalteNex;

public class ActionHeal : LegacyCreatureAction
{
    public GameObject healEffectPrototype;
    public CreatureStackEffectBuilder effect;
    public int value;
    public CreatureStackHealing mode;

    public override bool CanRetaliate()
    {
        return false;
    }

    public override bool CanProvokeRetaliation(CreatureStack retaliator)
    {
        return false;
    }

    protected override void Apply(FieldTile target)
    {
        // The creature is read from the targetTile field, not from the parameter; an empty tile
        // ends the action with no heal, effect or visual.
        CreatureStack creature = targetTile.creature;
        if (creature == null)
        {
            return;
        }
        creature.TakeHealing(owner, this, value, mode, animationSequence);
        SingletonBehaviour<BattleScene>.current.AddEffect(effect, player, creature, owner.count, animationSequence);
        if (healEffectPrototype != null)
        {
            Transform tileTransform = targetTile.transform;
            Vector3 position = tileTransform.position;
            // Depth comes from the field's depth for the tile's y, offset by -5, so the effect
            // gets its own sorting depth on that row.
            position.z = targetTile.field.GetZForY(position.y) - 5f;
            GameObject healEffect = UnityEngine.Object.Instantiate(healEffectPrototype, position, Quaternion.identity);
            // The effect is created at the world position first and then parented to the tile.
            healEffect.transform.parent = tileTransform;
            animationSequence.Play(healEffect.GetComponent<AnimationBase>(), owner, targetTile);
        }
    }

    public override ActionFilterTargetReason FilterTarget(FieldTile target)
    {
        if (target == null || target.creature == null)
        {
            return ActionFilterTargetReason.None;
        }
        CreatureStack creature = target.creature;
        CreatureAttributes attributes = creature.GetEffectiveAttributes();
        // Absent targets return None rather than a rejection; only a true "cantHeal" flag yields
        // Immunity.
        if (((JValue)attributes.custom).Bool("cantHeal"))
        {
            return ActionFilterTargetReason.Immunity;
        }
        return ActionFilterTargetReason.None;
    }

    public override bool ModifyTileAccent(FieldTile tile, ActionTargetCheckInfo check, ref FieldTileAccent accent)
    {
        bool handled = base.ModifyTileAccent(tile, check, ref accent);
        if (handled)
        {
            return handled;
        }
        // Tiles that MarkTarget rejects keep the base accent, so the immune highlight only
        // replaces tiles the action could otherwise reach.
        ActionTargetCheckInfo targetCheck = MarkTarget(tile, false);
        if (tile == null || tile.creature == null || targetCheck == ActionTargetCheckInfo.None)
        {
            return false;
        }
        if (FilterTarget(tile) == ActionFilterTargetReason.Immunity)
        {
            accent = FieldTileAccent.CantTarget;
            return true;
        }
        return false;
    }

    public override bool ProcessTouch(FieldTile tile)
    {
        bool handled = base.ProcessTouch(tile);
        if (handled)
        {
            return handled;
        }
        ActionTargetCheckInfo targetCheck = MarkTarget(tile, false);
        if (tile == null || tile.creature == null || targetCheck == ActionTargetCheckInfo.None)
        {
            return false;
        }
        if (FilterTarget(tile) == ActionFilterTargetReason.Immunity)
        {
            AlertPopup.Create(RalteNex.Localization.GetMessage("ActionHeal.ResistanceTo"));
            return true;
        }
        return false;
    }

    public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
    {
        // A range of 0 makes the action self-only: the caster's own tile is at distance 0 and
        // every other tile is unreachable (-1).
        if (range == 0)
        {
            if (owner != null && owner.tile == tile)
            {
                from = tile;
                return 0;
            }
            from = null;
            return -1;
        }
        return ActionBuff.GetDistanceToAct(tile, owner, range, out from);
    }

    /// <summary>
    /// Reports the same value and mode that Apply uses, so estimates match the heal actually
    /// applied.
    /// </summary>
    public override HealingInput GetHealingValue(FieldTile target)
    {
        return new HealingInput { value = value, mode = mode };
    }
}
