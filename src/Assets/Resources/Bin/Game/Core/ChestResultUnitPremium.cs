namespace BravelandOnline.Core
{
    // A creature of a premium chest: given as drawn, even onto a full stack.
    public class ChestResultUnitPremium : ChestResultUnit
    {
        public ChestResultUnitPremium(CreatureMetadata creature, int amount)
            : base(creature, amount)
        {
            isFullStack = false;
        }

        public ChestResultUnitPremium(CreatureRareness rareness)
            : base(rareness)
        {
            isFullStack = false;
        }
    }
}
