/*
 * Drops a healing item on the target tile; its strength scales with the owner's stack size, and
 * its look depends on how much of the stack survives. StartAction picks a variation index and sets
 * the projectile's animation to match. Apply creates the item, swaps its clip to that variation
 * and attaches a HealingApplicator, then places the item. If placement fails, the item is
 * destroyed.
 */
using FTRuntime;
using UnityEngine;

public class ActionTargetedPlaceHealingItem : TargetedCreatureAction
{
    public int                  healing;
    public CreatureStackHealing mode;
    public ProjectileBase       spriteProjectile;

    public AnimatedActivatable itemPrototype;
    public string[]            variations;

    /// <summary>
    /// The variation picked in StartAction and read in Apply; -1 means there are no variations.
    /// </summary>
    int _variation = -1;

    public ActionTargetedPlaceHealingItem()
    {
    }

    protected override void StartAction(FieldTile target)
    {
        base.StartAction(target);

        if (this.variations != null && this.variations.Length > 0)
        {
            // The random pick stands only when there is no owner; otherwise the surviving fraction
            // replaces it.
            this._variation = BattleScene.current.random.Range(0, this.variations.Length);

            if (this.owner != null)
            {
                // 70 of 100 left gives index 2, 50 of 100 (0.5) gives 1, and 20 of 100 gives 0;
                // these indices need at least three variations.
                if (this.owner.count / (float) this.owner.startCount >= 0.64f)
                    this._variation = 2;
                else if (this.owner.count / (float) this.owner.startCount >= 0.34f)
                    this._variation = 1;
                else
                    this._variation = 0;
            }
        }
        else
        {
            this._variation = -1;
        }

        if (this.spriteProjectile && this._variation >= 0)
            this.spriteProjectile.SetAnimation(this.variations[this._variation]);
    }

    protected override void Apply(FieldTile target)
    {
        var inst = Instantiate(this.itemPrototype);

        if (this._variation >= 0)
        {
            var clip = inst.GetComponentInChildren<SwfClip>();
            if (clip)
            {
                var currentClip = this.owner.creature as CreatureClip;
                if (currentClip)
                {
                    // Looks the variation name up in the owner creature's SWF. If the owner's
                    // creature is not a CreatureClip, the item keeps its clip; if the asset is not
                    // found, the clip becomes null.
                    var currentClipSwf = CreatureSwf.Find(currentClip.clipAssetName);
                    var newClipAssetInfo = currentClipSwf ? currentClipSwf.FindClipAsset(this.variations[this._variation]) : null;
                    clip.clip = newClipAssetInfo != null ? newClipAssetInfo.asset : null;
                }
            }
        }

        var healer = inst.gameObject.AddComponent<HealingApplicator>();
        // The heal value is the owner's count times the per-creature healing, for example 12 * 5 =
        // 60.
        healer.value = this.owner.count * this.healing;
        healer.healingMode = this.mode;

        if (!BattleScene.current.PlaceObject(inst, target))
        {
            Destroy(inst.gameObject);
            return;
        }
    }

    public override bool CanRetaliate()
    {
        return false;
    }

    public override bool CanProvokeRetaliation(CreatureStack retaliator)
    {
        return false;
    }
}
