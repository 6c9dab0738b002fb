/// <summary>
/// Chooses whether healing restores hit points, resurrects, or spawns more creatures.
/// </summary>
public enum CreatureStackHealing
{
	HitPointsOnly,
	Resurrect,
	SpawnMore,
}
