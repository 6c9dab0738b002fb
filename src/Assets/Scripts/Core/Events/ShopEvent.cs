/*
 * Fills a shop with creatures for the player's faction. The shop is filled only when the creature
 * list is empty. It chooses the creature set whose faction matches the player's first faction, or
 * the last set when none matches. Every set's amounts are reset to their start amounts, and the
 * chosen set is copied into new InfoCreature entries.
 */
using RalteNex;
using BravelandOnline.Core;
using BravelandOnline.Metadata;

namespace BravelandOnline
{
    public class ShopEvent : ShopEventBase
    {
        public BigInfoCreature[] creatures;

        protected override void FillShop()
        {
            var faction = BravelandOnline.Core.Player.current.factions[0].faction;
            if (_icreatures == null || _icreatures.Length == 0)
            {
                // Falls back to the last entry; for example, with three sets and no faction match,
                // index is 2.
                int index = creatures.Length - 1;
                for (int i = 0; i < creatures.Length; i++)
                {
                    if (creatures[i].faction == faction)
                    {
                        index = i;
                        break;
                    }
                }
                _icreatures = new InfoCreature[creatures[index].creature.Length];
                // Resets amounts in every faction's set, not only the chosen one.
                for (int i = 0; i < creatures.Length; i++)
                {
                    var mass = creatures[i].creature;
                    for (int j = 0; j < mass.Length; j++)
                    {
                        mass[j].amount = mass[j].startAmount;
                    }
                }
                for (int i = 0; i < creatures[index].creature.Length; i++)
                {
                    // Copies the values into new objects, so later changes to the shop entries do
                    // not touch the serialized arrays.
                    _icreatures[i] = new InfoCreature ()
                    {
                        creatureName = creatures[index].creature[i].creatureName,
                        amount = creatures[index].creature[i].amount,
                        startAmount = creatures[index].creature[i].startAmount,
                    };
                }
            }
        }
    }
}
