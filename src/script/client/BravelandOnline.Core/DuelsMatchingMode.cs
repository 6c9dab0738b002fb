/*
 * Duel matching modes: OnlineOnly, OnlineOften or OnlineRarely.
 */
namespace BravelandOnline.Core
{
	public enum DuelsMatchingMode
	{
		OnlineOnly,
		OnlineOften,
		OnlineRarely,
	}
}
