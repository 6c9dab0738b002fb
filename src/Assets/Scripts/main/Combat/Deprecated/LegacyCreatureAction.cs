/*
 * Base class for actions that judge each tile as a target from a flag set of target kinds and an
 * optional distance band. MarkTarget first rejects tiles outside the band. An empty tile then
 * gives Action for free-tile targeting or Hint for banded actions. For a creature, retaliation or
 * AnyCreature always gives Action, otherwise the ally and enemy flags are checked against the
 * owner's player.
 */
using RalteNex;
public abstract class LegacyCreatureAction : CreatureAction {
    public ActionTargetType targetType;

    /// <summary>
    /// Closest allowed distance, where 0 means no lower limit.
    /// </summary>
    public int rangeMin;

    /// <summary>
    /// Farthest allowed distance, where -1 means no upper limit.
    /// </summary>
    public int range = -1;

    public override ActionTargetType GetTargetType() {
        return this.targetType;
    }

    public override ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation) {
        CreatureStack creature = target.creature;

        BattlePlayerBase ownerPlayer = null;
        if (this.owner != null) {
            ownerPlayer = this.owner.player;
            // The band is checked only when the action has an owner and at least one limit is set.
            // For example, with rangeMin 2 and range 5, distances 1 and 6 are rejected.
            if ((this.range >= 0) || (this.rangeMin > 0)) {
                int dist = SingletonBehaviour<BattleScene>.current.GetDistance(target.tileX, target.tileY, this.owner.tile.tileX, this.owner.tile.tileY, null);
                if ((dist < this.rangeMin) || ((this.range >= 0) && (dist > this.range))) {
                    return ActionTargetCheckInfo.None;
                }
            }
        }
        if (creature == null) {
            if ((this.targetType & ActionTargetType.FreeTile) != 0 && target.IsFreeFor(null)) {
                return ActionTargetCheckInfo.Action;
            }
            // An empty free tile that is not itself a target still gets Hint when the action has
            // both a lower and an upper limit.
            if ((this.rangeMin > 0) && (this.range != -1) && target.IsFreeFor(null)) {
                return ActionTargetCheckInfo.Hint;
            }
            return ActionTargetCheckInfo.None;
        }
        if (retaliation) {
            return ActionTargetCheckInfo.Action;
        }
        // This is an exact comparison, so a flag mix that merely includes AnyCreature falls
        // through to the ally and enemy checks.
        if (this.targetType == ActionTargetType.AnyCreature) {
            return ActionTargetCheckInfo.Action;
        }
        // Without an owner, ownerPlayer stays null, so a creature never matches on the ally or
        // enemy flags.
        if ((ownerPlayer != null) && SingletonBehaviour<BattleScene>.current.IsAlly(this.owner, ownerPlayer, creature, null) && (this.targetType & ActionTargetType.Ally) != 0) {
            return ActionTargetCheckInfo.Action;
        }
        if ((ownerPlayer != null) && SingletonBehaviour<BattleScene>.current.IsEnemy(this.owner, ownerPlayer, creature, null) && (this.targetType & ActionTargetType.Enemy) != 0) {
            return ActionTargetCheckInfo.Action;
        }
        return ActionTargetCheckInfo.None;
    }
}
