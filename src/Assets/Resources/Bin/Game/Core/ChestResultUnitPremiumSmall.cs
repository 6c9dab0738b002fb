namespace BravelandOnline.Core
{
    // A creature of a small premium chest (or of a random chest's creature slot).
    public class ChestResultUnitPremiumSmall : ChestResultUnitPremium
    {
        public ChestResultUnitPremiumSmall(CreatureMetadata creature, int amount)
            : base(creature, amount)
        {
        }

        public ChestResultUnitPremiumSmall(CreatureRareness rareness)
            : base(rareness)
        {
        }
    }
}
