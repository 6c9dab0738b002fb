/*
 * Outcomes of reading player data, including Empty, NoOperation and VersionTooBig.
 */
namespace BravelandOnline.Core
{
	public enum PlayerReadResult
	{
		OK,
		UnknownError,
		NoOperation,
		Empty,
		VersionTooBig,
	}
}
