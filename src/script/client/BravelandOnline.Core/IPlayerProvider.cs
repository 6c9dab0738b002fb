/*
 * Combines the spell and item providers with lookups for level, faction, skin and attributes.
 */
namespace BravelandOnline.Core
{
	public interface IPlayerProvider : ISpellProvider, IItemProvider
	{
		int level { get; }
		CreatureFaction faction { get; }
		string skinId { get; }
		int GetAttributeValue( PlayerAttribute attr );
	}
}
