namespace BravelandOnline.Core
{
	//contains classes related to Clans
	public class ChestResultUnitClan : ChestResultUnit
	{
		public ChestResultUnitClan(CreatureMetadata creature, int amount)
			: base(creature, amount)
		{
			// runs after the base constructor, so clan results always start as not a full stack
			this.isFullStack = false;
		}
	}
}
