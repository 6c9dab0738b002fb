// Stand-in for the Spine runtime: PlayerFactionData imports the namespace and uses none of its types.
namespace Spine
{
}
