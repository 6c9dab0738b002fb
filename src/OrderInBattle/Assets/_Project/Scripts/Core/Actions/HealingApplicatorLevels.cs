/*
 * Heals the creature on a target tile by an amount fixed in Configure. That amount comes from a
 * per-level table plus the casting player's level. Targets whose custom attributes set cantHeal
 * are reported as immune.
 */
using LitJson;
using UnityEngine;

public class HealingApplicatorLevels : SpellApplicatorBase
{
    public CreatureStackHealing healingMode;
    public SpellLevelHealValue[] levels;
    
    protected int _value;

    public override void Configure(int level, BattlePlayerBase player)
    {
        // With no table, _value keeps whatever it held before, 0 if never set.
        if (levels != null && levels.Length > 0)
        {
            // Example: 3 entries and level 5 use index 2. A base of 10 with 2 per level at player
            // level 4 gives 18.
            level = Mathf.Clamp(level, 0, levels.Length - 1);
            _value = levels[level].baseValue + levels[level].perLevelValue * player.level;
        }
    }

    public override void Apply(FieldTile target)
    {
        CreatureStack stack = target.creature;

        // Empty tiles and dead stacks are ignored.
        if (!stack || stack.isDead)
            return;

        stack.TakeHealing(null, null, _value, healingMode, action.animationSequence);
    }

    public override ActionFilterTargetReason CanAffect(FieldTile target)
    {
        if (target == null || target.creature == null)
            return ActionFilterTargetReason.None;

        CreatureStack stack = target.creature;
        var attributes = stack.GetEffectiveAttributes();

        if (LitJson.JValueExtensions.Bool(attributes.custom, "cantHeal"))
            return ActionFilterTargetReason.Immunity;
        
        return ActionFilterTargetReason.None;
    }
    
    public override void SetHealingValue(ref HealingInput value)
    {
        value.value = _value;
        value.mode = healingMode;
    }
}
