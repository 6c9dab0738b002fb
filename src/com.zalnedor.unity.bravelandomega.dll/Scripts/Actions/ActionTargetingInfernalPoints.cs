/*
 * Offers as free-tile targets only the tiles that the battle scene's InfernalPoints component
 * picks for a creature, capped at maxPoints. The tile list is loaded lazily on the first check or
 * read, and the same list is reused across loads. UpdateState marks the list stale, so the next
 * query refills it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RalteNex;

public class ActionTargetingInfernalPoints : ActionTargetingBase
{
    public int maxPoints = 5;
    public Creature creature;
    bool _loaded;
    List<FieldTile> _targets;
    /// <summary>
    /// This wrapper is created once over _targets, so it shows every later reload of that list.
    /// </summary>
    ReadOnlyCollection<FieldTile> _currentTargets;

    public ReadOnlyCollection<FieldTile> currentTargets
    {
        get
        {
            if (!_loaded)
                Load();

            return _currentTargets ?? (_currentTargets = _targets.AsReadOnly());
        }
    }

    public override void UpdateState()
    {
        _loaded = false;
    }

    public override ActionTargetType GetTargetType()
    {
        return ActionTargetType.FreeTile;
    }

    public override ActionTargetCheckInfo CheckTarget(FieldTile target)
    {
        if (!_loaded)
            Load();

        if (_targets.Contains(target))
            return ActionTargetCheckInfo.Action;

        return ActionTargetCheckInfo.None;
    }
    
    public override bool ModifyTileAccent(FieldTile tile, ActionTargetCheckInfo check, ref FieldTileAccent accent)
    {
        if (check == ActionTargetCheckInfo.Action)
        {
            accent = FieldTileAccent.InfernalPoint;
            return true;
        }
        return false;
    }

    public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
    {
        // Acting needs no movement: the distance is 0 from the owner's tile, or the origin is null
        // when there is no owner.
        from = owner != null ? owner.tile : null;
        return 0;
    }

    void Load()
    {
        _loaded = true;

        if (_targets == null)
            _targets = new List<FieldTile>(maxPoints);

        _targets.Clear();

        // If the scene has no InfernalPoints component, the list stays empty and every tile
        // returns None.
        var points = SingletonBehaviour<BattleScene>.current.GetComponent<InfernalPoints>();
        if (points)
            points.FillTilesFor(creature, maxPoints, _targets);
    }
}
