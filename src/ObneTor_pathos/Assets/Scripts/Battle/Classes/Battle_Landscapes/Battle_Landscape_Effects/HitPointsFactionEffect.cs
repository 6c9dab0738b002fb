/*
 * Changes a creature's maximum hit points by a whole percent for stacks of one profession,
 * rounding the change and never leaving fewer than 1.
 */
using FixMath.NET;
using UnityEngine;

public class HitPointsFactionEffect : FactionEffect {

    // Fields ------------------------------------------------------------------
    private int _percent;

    // Constructor -------------------------------------------------------------
    public HitPointsFactionEffect(int percent, CreatureProfession profession) :
        base(profession) {

        _percent = percent;
    }

    // CreatureStackEffect -----------------------------------------------------
    public override void Affect(CreatureAttributes attributes) {
        // With 50 max and -30 percent the change is Round(-15), giving 35; -100 gives 0, raised to
        // 1.
        attributes.maxHitPoints = Mathf.Max(1,
            attributes.maxHitPoints + (int)Fix64.Round((Fix64)attributes.maxHitPoints *
            (Fix64)_percent / 100));
    }
}
