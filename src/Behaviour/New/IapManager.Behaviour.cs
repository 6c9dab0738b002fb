/*
 * Empty nested helper component type that the IapManager singleton base is parameterized with.
 */
using RalteNex;
namespace BravelandOnline
{
	public partial class IapManager
	{

		public class Behaviour : GlobalSingletonHelper2< IapManager, BravelandOnline.IapManager.Behaviour >
		{
		}

	}
}
