/*
 * Completion and success flags shared by save manager results.
 */
namespace BravelandOnline.Core
{
	public interface ISaveManagerResult
	{
		bool IsCompleted { get; }
		bool IsSuccessful { get; }
	}
}
