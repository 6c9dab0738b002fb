/*
 * Identifies an adventure battle by campaign id, battle id and battle type.
 */
namespace BravelandOnline
{
	public struct AdventureBattleInfo
	{
		public string campaignId;
		public string battleId;
		public AdventureBattleType type;
	}
}
