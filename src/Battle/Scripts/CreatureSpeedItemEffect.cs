/*
 * Adds a flat value to speed for stacks on the configured side whose creature className equals
 * creatureType, replacing the base player-only side test.
 */
using UnityEngine;

public class CreatureSpeedItemEffect : ItemEffect
{
    public int value;
    [CreatureType]
    public string creatureType;
    public PlayerSide side;

    public override bool CanAffect(CreatureStack stack){
        return stack.player.side == side && stack.creature.metadata.className == creatureType;
    }
     
    public override void Affect(CreatureStack target, CreatureAttributes attributes){
        attributes.speed += value;
    }
}
