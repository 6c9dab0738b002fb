namespace BravelandOnline.Core
{
	// Random sequences of the player by use: drops share the chests' key.
	public enum GameRandomType : uint
	{
		Drop = 4,
	}
}
