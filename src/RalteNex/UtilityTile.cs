namespace RalteNex
{
	/// <summary>
	/// A cell of a UtilityMap: a search's mark, its value (a distance, mostly) and free bits.
	/// </summary>
	public struct UtilityTile
	{
		public bool marked;
		public int value;
		public uint flags;

		public bool GetFlag(int bit)
		{
			return (flags & (1u << bit)) != 0;
		}

		public void SetFlag(int bit, bool set)
		{
			flags = set ? flags | (1u << bit) : flags & ~(1u << bit);
		}
	}
}
