/*
 * Removal modes. None is -1, so the zero default is SaveDelete.
 */
namespace BravelandOnline
{
	public enum RemoveMode
	{
		None = -1,
		SaveDelete = 0,
		SaveCacheDelete = 1
	}
}
