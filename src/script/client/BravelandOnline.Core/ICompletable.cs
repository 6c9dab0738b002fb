/*
 * Exposes whether an operation has completed and whether it succeeded.
 */
namespace BravelandOnline.Core
{
	public interface ICompletable
	{
		bool IsCompleted { get; }
		bool IsSuccess { get; }
	}
}
