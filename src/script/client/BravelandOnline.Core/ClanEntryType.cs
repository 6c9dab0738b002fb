/*
 * How players join a clan: Open entry or Premoderated approval.
 */
namespace BravelandOnline.Core
{
	public enum ClanEntryType
	{
		Open,
		Premoderated,
	}
}
