/*
 * Places a copy of a trap prototype on the target tile, carrying damage set by spell level, and
 * fades it in when it has an opacity controller. Configure copies the prototype's damage and
 * overrides the amount. Apply creates and places the trap and removes the one this applicator
 * placed before. It then plays itself as an IAnimation, which counts as finished once the
 * controller reference is cleared.
 */
using System.Collections;
using UnityEngine;
using RalteNex;

public class SpellSpawnTrapApplicator : SpellApplicatorBase, IAnimation {
    public Trap trapPrototype;
    public SpellLevelDamageValue[] levels;
    private ActionDamage _damage;
    private PPOpacityController _opacityController;
    private Trap _oldTrap;

    public override void Configure(int level, BattlePlayerBase player) {
        // Starts from the prototype's damage so its type and flags carry over; only min and max
        // are replaced.
        _damage = trapPrototype.damage;
        if (levels != null && levels.Length > 0) {
            level = Mathf.Clamp(level, 0, levels.Length - 1);
            int dmg = levels[level].baseValue + levels[level].perLevelValue * player.level;
            _damage.minValue = _damage.maxValue = dmg;
            // The player-spell flag is added only when a level table exists and the caster is on
            // the player side.
            if (player.side == PlayerSide.Player) {
                _damage.flags |= ActionDamageFlags.DamageFromPlayerSpell;
            }
        }
    }

    public override void Apply(FieldTile target) {
        var trap = Object.Instantiate(trapPrototype);
        trap.player = action.player;
        trap.damage = _damage;
        // When placement fails, the new copy is destroyed and the earlier trap stays.
        if (!BattleScene.current.PlaceObject(trap, target)) {
            Destroy(trap.gameObject);
            return;
        }

        // The earlier trap is detached from its tile and destroyed, so only the newest trap from
        // this applicator remains.
        if (_oldTrap) {
            _oldTrap.tile.DetachPlaceable(_oldTrap);
            Destroy(_oldTrap.gameObject);
        }
        _oldTrap = trap;

        trap.gameObject.SetActive(true);

        _opacityController = trap.GetComponent<PPOpacityController>();
        // Without an opacity controller the trap appears at once and no animation is queued.
        if (_opacityController) {
            var act = action;
            if (act) {
                act.animationSequence.Play(this, null, null);
            }
        }
    }
    
    private IEnumerator AnimateOpacity() {
        _opacityController.opacity = 0f;
        do {
            yield return null;
        } while (GlobalSingleton<PPTextureManager>.current.isLoading);

        float step = 2f;
        // The fade runs only when IsAlly holds for the action's side and the local user's player;
        // otherwise the opacity stays 0 and the animation ends at once.
        if (BattleScene.current.IsAlly(action.owner, action.player, null, BattleScene.current.userPlayer)) {
            while (_opacityController.opacity < 1f) {
                yield return null;
                _opacityController.opacity += step * Time.deltaTime;
            }
        }

        _opacityController = null;
    }

    #region IAnimation implementation
    /// <summary>
    /// True once AnimateOpacity clears the controller, and also while no controller has been found.
    /// </summary>
    bool IAnimation.isFinished {
        get {
            return !_opacityController;
        }
    }

    string IAnimation.currentEvent {
        get { return null; }
    }

    void IAnimation.SetAnimationSequence(AnimationSequence animationSequence) { }

    void IAnimation.SetOwner(CreatureStack owner) { }

    void IAnimation.SetTarget(FieldTile tile) { }

    void IAnimation.ReleaseAnimationSequence(AnimationSequence animationSequence) { }

    void IAnimation.Play() {
        StartCoroutine(AnimateOpacity());
    }

    IAnimation IAnimation.Retain() { return this; }
    RalteNex.IRefCountObject RalteNex.IRefCountObject.Retain() { return this; }
    void RalteNex.IRefCountObject.Release() { }

    void IAnimation.Stop() { }
    #endregion
}
