/*
 * Duel end report. enemyLossFactor is nullable, so it can be left absent.
 */
namespace BravelandOnline.Core
{
	public struct RemoteEndDuelData
	{
		public int enemyId;
		public bool win;
		public bool isOnline;
		public bool ignoreRating;
		public int kills;
		public float? enemyLossFactor;
	}
}
