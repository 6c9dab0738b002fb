namespace BravelandOnline.Core
{
    // Exactly so many creatures of one kind, as bought; a new kind joins the squad.
    public class ChestResultUnitSimple : ChestResultUnit
    {
        public ChestResultUnitSimple(CreatureMetadata creature, int amount)
            : base(creature, amount)
        {
            isFullStack = false;
        }

        public override void Apply()
        {
            isNew = Player.current.GetAvaliableUnit(creature.className) == null;
            Player.current.AddUnits(creature, amount, false);
            if (isNew)
                Player.current.AddUnitToSquad(creature);
        }
    }
}
