/*
 * Shifts the owner's depth away from the target creature's when both share the same z: Play sets
 * it to the field's z for a y just below the owner's, and Stop sets it to the z for a y just
 * above.
 */
using UnityEngine;

public class CreatureAnimationMoveZ : AnimationBase
{
    public override void Play()
    {
        if (owner.creature.transform.position.z == target.creature.creature.transform.position.z) {
            var p = owner.creature.transform.position;
            var f = BattleScene.current.field;
            owner.creature.SetZ(f.GetZForY(p.y - 0.0001f));
        }
    }

    public override void Stop()
    {
        if (owner.creature.transform.position.z == target.creature.creature.transform.position.z) {
            var p = owner.creature.transform.position;
            var f = BattleScene.current.field;
            owner.creature.SetZ(f.GetZForY(p.y + 0.0001f));
        }
    }
}
