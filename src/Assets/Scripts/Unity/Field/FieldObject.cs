/*
 * Base for objects on field tiles: the tile list is created on first use and tile is its first
 * entry or null. FillOccupiedTiles reports offsets from the anchor tile, by default only the
 * anchor.
 */
using UnityEngine;
using System.Collections.Generic;
using RalteNex;

public abstract class FieldObject : MonoBehaviour
{
	private List<FieldTile> _tiles;
	
	public abstract FieldObjectType type { get; }
    public FieldTile tile { get { return _tiles != null && _tiles.Count > 0 ? _tiles[0] : null; } }
	public List<FieldTile> tiles { get { return _tiles ?? (_tiles = new List<FieldTile>(1)); } }

    public virtual bool ignoreAbility { get { return true; } }
    public virtual bool isPassable { get { return true; } }
    protected virtual bool canBePassedThrough { get { return false; } }
    public virtual bool canBeReplaced { get { return false; } }

    /// <summary>
    /// True when either isPassable or canBePassedThrough is.
    /// </summary>
    public bool isPassableThrough { get { return isPassable || canBePassedThrough; } }

    public virtual void FillOccupiedTiles(List<IntVector2> target)
    {
        target.Add(IntVector2.zero);
    }
}
