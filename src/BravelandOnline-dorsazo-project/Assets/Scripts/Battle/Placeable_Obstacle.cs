/// <summary>
/// Marks a placed field object as impassable and as hiding its tile.
/// </summary>
public class Obstacle : Placeable {
    public override bool isPassable { get { return false; } }
    public override bool hideTile { get { return true; } }
}
