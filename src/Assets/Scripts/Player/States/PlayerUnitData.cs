/*
 * Represents one named stack of the player's creatures, with a total amount and a separate gifted
 * amount; the name is fixed after construction. The helper methods look up the creature's metadata
 * by name to build its display label and its effective battle count.
 */
using LitJson;
using UnityEngine;

namespace BravelandOnline.Core
{
    public class PlayerUnitData
    {
        public PlayerUnitData( string name, int amount )
        {
            this.name = name;
            this.amount = amount;
        }

        public PlayerUnitData( string name, int amount, int giftedAmount )
        {
            this.name = name;
            this.amount = amount;
            this.giftedAmount = giftedAmount;
        }

        public string name { get; private set; }
        public int amount { get; set; }
        public int giftedAmount { get; set; }

        public string GetAmountLabel()
        {
            var m = CreatureMetadata.Find( name );
            return m.GetAmountLabel( amount, "#43e75e", "#ff9955", true );
        }

        /// <summary>
        /// Caps the stored amount at the creature's maximum, then applies the morale penalty. For
        /// example, 120 creatures with a maximum of 100 become 100 before the penalty.
        /// </summary>
        public int GetAmount( int morale )
        {
            var m = CreatureMetadata.Find( name );
            var max = m.GetMaxCreatures();
            var amount = Mathf.Min( this.amount, max );

            return CreatureMetadata.ApplyMoralePenalty( amount, morale );
        }
    }
}
