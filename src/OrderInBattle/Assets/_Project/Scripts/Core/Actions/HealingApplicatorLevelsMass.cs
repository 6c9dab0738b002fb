/*
 * Heals the main target with the full configured value. Up to targetCount other living, non-enemy
 * creatures, picked at random, are healed by the value times percentToAllies, and anim plays on
 * each healed tile.
 */
using System.Collections.Generic;

using UnityEngine;
public class HealingApplicatorLevelsMass : HealingApplicatorLevels
{
    public AnimationBase anim;
    public float percentToAllies = 1f;
    public int targetCount = 1;
    
    public override void Apply(FieldTile target)
    {
        CreatureStack stack = target.creature;

        if (!stack || stack.isDead)
            return;

        var targets = new List<FieldTile>();
        
        foreach (var c in BattleScene.current.aliveCreatures)
        {
            if (!c || c.isDead)
                continue;

            // Side is judged from the spell's owner and player, so spell must be set.
            if (BattleScene.current.IsEnemy(spell.owner, spell.player, c, c.player))
                continue;

            if (target == c.tile)
                continue;
            
            targets.Add(c.tile);               
        }

        // Random tiles are removed until at most targetCount remain; a targetCount of 0 or less
        // clears the list.
        while (targets.Count > 0 && targets.Count > targetCount)
            targets.RemoveAt(BattleScene.current.random.Range(0, targets.Count));
        
        foreach (var t in targets)
        {
            CreatureStack s = t.creature;
            // The int cast truncates: 25 × 0.5 = 12.5 heals 12.
            s.TakeHealing(null, null, (int)(_value * percentToAllies), healingMode, action.animationSequence);

            var effectAnim = AnimationBase.GetAnimation(anim);
            if (effectAnim)
                spell.animationSequence.Play(effectAnim, spell.owner, t);
        }
        
        var applyAnimation = AnimationBase.GetAnimation(anim);
        if (applyAnimation)
            spell.animationSequence.Play(applyAnimation, spell.owner, target);

        // The main target is healed last, after the other heals and animations are queued.
        stack.TakeHealing(null, null, _value, healingMode, action.animationSequence);
    }
}
