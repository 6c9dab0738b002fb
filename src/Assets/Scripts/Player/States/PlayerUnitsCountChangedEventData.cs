/*
 * An immutable event payload that pairs a player's unit entry with the change in its amount.
 */
namespace BravelandOnline.Core
{
    public struct PlayerUnitsCountChangedEventData
    {
        public readonly PlayerUnitData unit;
        public readonly int amountDelta;

        public PlayerUnitsCountChangedEventData( PlayerUnitData unit, int amountDelta )
        {
            this.unit = unit;
            this.amountDelta = amountDelta;
        }
    }
}
