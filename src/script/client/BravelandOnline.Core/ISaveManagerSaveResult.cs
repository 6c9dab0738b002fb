/*
 * Save result that also reports a detailed SaveManagerSaveResultStatus.
 */
namespace BravelandOnline.Core
{
	public interface ISaveManagerSaveResult : ISaveManagerResult
	{
		SaveManagerSaveResultStatus Status { get; }
	}
}
