/*
 * Reports whether an opacity controller also governs its siblings.
 */
namespace BravelandOnline
{
	public interface INestedOpacityController
	{
		bool DoesControlSiblings();
	}
}
