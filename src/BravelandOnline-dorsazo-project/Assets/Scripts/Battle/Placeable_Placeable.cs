/*
 * Base for objects placed on the battle field; by default it neither stops a moving stack nor
 * hides its tile, and it can cover extra tiles.
 */
using System.Collections.Generic;
using RalteNex;

public class Placeable : FieldObject {
    public override FieldObjectType type { get { return FieldObjectType.Placeable; } }

    public virtual bool stopMovement(CreatureStack stack) {
        return false;
    }

    public virtual bool hideTile { get { return false; } }

    public IntVector2[] additionalTiles;

    public override void FillOccupiedTiles(List<IntVector2> target) {
        base.FillOccupiedTiles(target);
        // A null array means the object covers only the tiles the base reports.
        if (additionalTiles != null)
            target.AddRange(additionalTiles);
    }
}
