/// <summary>
/// Movement modes: Walk, Fly or Teleport.
/// </summary>
public enum MoveType
{
	Walk,
	Fly,
	Teleport,
}
