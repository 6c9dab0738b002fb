/*
 * Picks tiles for infernal points: InfernalPoints chooses one of the InfernalPointsSet components
 * on its object at random, caches it and passes requests to it, and the set maps its field-local
 * points to tiles.
 */
using System.Collections.Generic;
using PPTech;
using UnityEngine;

public class InfernalPoints : MonoBehaviour
{
    private InfernalPointsSet _set;

    /// <summary>
    /// The set is chosen once, and later calls return true with the cached set; returns false when
    /// the object has no sets.
    /// </summary>
    public bool EnsureSet(IRandom random)
    {
        if (_set)
        {
            return true;
        }

        var sets = GetComponents<InfernalPointsSet>();

        if (sets.Length == 0)
        {
            return false;
        }

        _set = sets[random.Range(0, sets.Length)];

        return true;
    }

    public void FillTilesFor(Creature creature, int maxCount, List<FieldTile> target)
    {
        // The set is picked lazily using the battle's random source; with no set, nothing is
        // added.
        if (_set == null && !EnsureSet(BattleScene.current.random))
        {
            return;
        }

        _set.FillTilesFor(creature, maxCount, target);
    }
}

public class InfernalPointsSet : MonoBehaviour
{
    public Vector2[] locations;

    /// <summary>
    /// Appends up to maxCount free tiles to target, in location order, without clearing it; points
    /// that map to no tile or to a tile that is not free are skipped and do not use up the count.
    /// </summary>
    public void FillTilesFor(Creature creature, int maxCount, List<FieldTile> target)
    {
        if (locations == null)
        {
            return;
        }
        
        var field = BattleScene.current.field;
        var fieldTransform = field.transform;
        
        for (var i = 0; i < locations.Length; i++)
        {
            if (maxCount <= 0)
            {
                break;
            }

            var point = locations[i];
            var tile = field.GetTileAtPosition(fieldTransform.localToWorldMatrix * new Vector4(point.x, point.y, 0f, 1f));

            if (!tile || !tile.IsFreeForCreature(creature))
            {
                continue;
            }

            target.Add(tile);
            maxCount--;
        }
    }
}
