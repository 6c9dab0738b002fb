/// <summary>
/// Z layers to render battle objects
/// </summary>
public static class BattleMapLayers
{
	// 3D objects
	public const float Background = 150f;
    /// <summary>
    /// Evaluates to 149, one unit below Background.
    /// </summary>
    public const float BackgroundDecorations = Background - 1f;
	public const float Tiles = 145f;
	public const float Objects = 120f;
    public const float ObjectsZStep = 10f;
    /// <summary>
    /// Same value, 50, as Foreground and Middle; from Objects (120), seven ObjectsZStep steps reach
    /// it.
    /// </summary>
    public const float ObjectsLast = 50f;
	public const float Foreground = 50f;

	// GUI objects
	public const float Stacks = 45f;
	public const float Indicators = 40f;
	public const float Middle = 50f;
	/// <summary>
	/// Same depth, 40, as Indicators.
	/// </summary>
	public const float TutorialMap = 40f;
	public const float UI = 30f;
	public const float Popup = 20f;
	public const float Tutorial = 10f;
	/// <summary>
	/// Lowest value of all layers here.
	/// </summary>
	public const float Fader = 5f;
}
