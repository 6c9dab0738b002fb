/*
 * Creature configuration: rareness, request factor and minimal points.
 */
namespace BravelandOnline
{
	public struct CreatureConfig
	{
		public CreatureRareness rareness;
		public float requestFactor;
		public int minimalPoints;
	}
}
