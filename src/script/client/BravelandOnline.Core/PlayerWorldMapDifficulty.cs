/*
 * World map difficulty settings: a factor before the start, plus start and finish nodes, each with
 * its own factor.
 */
namespace BravelandOnline.Core
{
	public struct PlayerWorldMapDifficulty
	{
		public float beforeFactor;
		public string startNode;
		public float startFactor;
		public string finishNode;
		public float finishFactor;
	}
}
