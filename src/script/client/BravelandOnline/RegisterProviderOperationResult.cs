/*
 * Outcomes of a register provider operation, including UserNotFound.
 */
namespace BravelandOnline
{
	public enum RegisterProviderOperationResult
	{
		None,
		Success,
		Error,
		UserNotFound,
	}
}
