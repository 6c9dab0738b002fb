/// <summary>
/// Battle field tile info holder
/// </summary>
public struct BattleTile
{
	/// <summary>
	/// Is current tile targeted
	/// </summary>
	public bool marked;

	/// <summary>
	/// Distance to tile from source
	/// </summary>
	public int value;

	/// <summary>
	/// Current tile type
	/// </summary>
	public BattleTileType type;

    /// <summary>
    /// Flag to indicate this tile is rendered as a hint
    /// </summary>
    public bool hint;
}
