/*
 * Describes one unit-shop slot that sells a limited stock of a single creature for gold or
 * diamonds. Each successful purchase spends the currency, takes one from the remaining amount,
 * gives the player one unit and logs the action. Subclasses supply the slot id and set creature,
 * amount and startAmount. StartAmount computes a starting stock from the creature's rareness and
 * leadership cost, the player's leadership, and how much of that leadership the player already
 * fills with this creature.
 */
using BravelandOnline.Core;
using LitJson;
using UnityEngine;
using RalteNex;

namespace BravelandOnline.Core
{
    /// <summary>
    /// Slot state lives in protected-set properties, so only subclasses can restock or reassign the
    /// creature.
    /// </summary>
    public abstract class UnitRefillSlot
    {
        /// <summary>
        /// Stock still for sale; both purchase methods refuse once it reaches zero.
        /// </summary>
        public int amount { get; protected set; }
        /// <summary>
        /// Stock the slot started with; passed with amount to the creature's pricing, so the price
        /// can depend on how much has been sold.
        /// </summary>
        public int startAmount { get; protected set; }
        public CreatureMetadata creature { get; protected set; }

        /// <summary>
        /// Written into the "refill" log entry so that purchases can be told apart by slot.
        /// </summary>
        protected abstract string GetId();

        public virtual string GetLockedText() { return null; }

        public virtual Color? GetColor() { return null; }

        /// <summary>
        /// Returns 0 when no creature is assigned; otherwise the creature computes the price from
        /// the starting and remaining stock.
        /// </summary>
        public int GetCurrentCost()
        {
            if (!creature) return 0;

            return creature.GetCurrentCost(startAmount, amount);
        }

        /// <summary>
        /// Nothing changes unless a creature is set, stock remains and the gold spend succeeds.
        /// </summary>
        public bool Consume()
        {
            if (!creature) return false;
            if (amount <= 0) return false;

            // Reads the price before amount is decremented, so the price paid matches the stock as
            // it was before this purchase.
            var cost = GetCurrentCost();
            if (!GlobalSingleton<Player>.current.SpendGold(cost)) return false;

            // Decrements the stock only after payment succeeds, so a failed spend leaves the slot
            // as it was.
            amount--;
            GlobalSingleton<Player>.current.AddUnits(creature, 1);
            // Logs the gold as a negative number to record money spent.
            GlobalSingleton<Player>.current.LogAction("refill", new JObject { { "id", GetId() }, { "unit", new JObject { { "id", creature.className }, { "count", 1 } } }, { "gold", -cost } });
            return true;
        }

        /// <summary>
        /// The diamond price comes from the caller rather than from GetCurrentCost, and the
        /// purchase is logged as "buy.unit" instead of "refill".
        /// </summary>
        public bool ConsumeDiamonds(int cost)
        {
            if (!creature) return false;
            if (amount <= 0) return false;
            
            // When the spend fails, the shortage popup opens and the slot's stock is left
            // unchanged.
            if(!GlobalSingleton<Player>.current.SpendDiamonds(cost, "Unit", creature.className))
            {
                DiamondShopPopup.ShowNotEnough();
                return false;
            }
            amount--;
            GlobalSingleton<Player>.current.AddUnits(creature, 1);
            GlobalSingleton<Player>.current.LogAction("buy.unit", new JObject { { "unit", new JObject { { "id", creature.className }, { "count", 1 } } }, { "diamonds", -cost } });
            return true;
        }

        /// <summary>
        /// Returns 0 without a creature. The result depends on rareness, on which of three
        /// leadership tiers the player is in, and on a fill-ratio bucket.
        /// </summary>
        protected int StartAmount()
        {
            if (creature == null)
            {
                return 0;
            }
            PlayerUnitData avaliableUnit = GlobalSingleton<Player>.current.GetAvaliableUnit(creature.name);
            // Leadership already used by this creature: for example, 5 owned units with a
            // leadership cost of 10 give 50.
            int ownedLeadership = (avaliableUnit == null) ? 0 : (creature.leadership * avaliableUnit.amount);
            int leadership = GlobalSingleton<Player>.current.GetLeadership(creature.profession);
            float fillRatio = 1f;
            // The guard keeps maxCount at 1 or more, so the division cannot be by zero. If the
            // creature costs no leadership or the player cannot field even one, fillRatio stays 1
            // and the final bucket is used.
            if (creature.leadership > 0 && leadership >= creature.leadership)
            {
                // With 50 used, a cost of 10 and 200 player leadership, ownedCount is 5, maxCount
                // is 20 and fillRatio is 0.25.
                int ownedCount = Mathf.FloorToInt((float)ownedLeadership / (float)creature.leadership);
                int maxCount = Mathf.FloorToInt((float)leadership / (float)creature.leadership);
                fillRatio = (float)ownedCount / (float)maxCount;
            }
            // Stays 0 for any rareness not listed in the switch.
            int result = 0;
            // Bucket thresholds; each chain below picks the first one that fillRatio is below,
            // testing cropPercent1, then 2, then 3, then 1.0.
            float cropPercent1 = GlobalSingleton<Player>.current.UnitShopCountCropByUnitPercent1();
            float cropPercent2 = GlobalSingleton<Player>.current.UnitShopCountCropByUnitPercent2();
            float cropPercent3 = GlobalSingleton<Player>.current.UnitShopCountCropByUnitPercent3();
            // Leadership tier thresholds: moreOnLead2 is tested first, then moreOnLead1, and
            // otherwise the lowest tier is used.
            int moreOnLead1 = GlobalSingleton<Player>.current.UnitShopCountMoreCreaturesOnLead1();
            int moreOnLead2 = GlobalSingleton<Player>.current.UnitShopCountMoreCreaturesOnLead2();
            switch (creature.rareness)
            {
                case CreatureRareness.Common:
                    // Common creatures split on a leadership cost of 20. In the top tier, a
                    // cost-20 creature with fillRatio under cropPercent1 starts at 70, while a
                    // cost-25 creature gets 60.
                    if (leadership > moreOnLead2)
                    {
                        if (fillRatio < (double)cropPercent1)
                        {
                            result = ((creature.leadership <= 20) ? 70 : 60);
                        }
                        else if (fillRatio < (double)cropPercent2)
                        {
                            result = ((creature.leadership <= 20) ? 60 : 50);
                        }
                        else if (fillRatio < (double)cropPercent3)
                        {
                            result = ((creature.leadership <= 20) ? 50 : 40);
                        }
                        else if (fillRatio < 1.0)
                        {
                            result = ((creature.leadership <= 20) ? 40 : 30);
                        }
                        else
                        {
                            // A fillRatio of 1 or more, meaning the player already fills all their
                            // leadership with this creature, gives the fixed minimum for the tier.
                            result = 30;
                        }
                    }
                    else if (leadership > moreOnLead1)
                    {
                        // The middle tier offers ten fewer units than the top tier in the lower
                        // buckets, with a floor of 30.
                        if (fillRatio < (double)cropPercent1)
                        {
                            result = ((creature.leadership <= 20) ? 60 : 50);
                        }
                        else if (fillRatio < (double)cropPercent2)
                        {
                            result = ((creature.leadership <= 20) ? 50 : 40);
                        }
                        else if (fillRatio < (double)cropPercent3)
                        {
                            result = ((creature.leadership <= 20) ? 40 : 30);
                        }
                        else if (fillRatio < 1.0)
                        {
                            result = ((creature.leadership <= 20) ? 30 : 30);
                        }
                        else
                        {
                            result = 30;
                        }
                    }
                    else if (fillRatio < (double)cropPercent1)
                    {
                        // The lowest tier starts at 50 or 40 and falls to 30 by the cropPercent3
                        // bucket.
                        result = ((creature.leadership <= 20) ? 50 : 40);
                    }
                    else if (fillRatio < (double)cropPercent2)
                    {
                        result = ((creature.leadership <= 20) ? 40 : 30);
                    }
                    else if (fillRatio < (double)cropPercent3)
                    {
                        result = ((creature.leadership <= 20) ? 30 : 30);
                    }
                    else if (fillRatio < 1.0)
                    {
                        result = ((creature.leadership <= 20) ? 30 : 30);
                    }
                    else
                    {
                        result = 30;
                    }
                    break;
                case CreatureRareness.Rare:
                    // Rare creatures split on a cost of 70 in the first buckets and on 50 in the
                    // later top-tier ones. In the top tier a full army gives 10, while in the
                    // other tiers it gives 20.
                    if (leadership > moreOnLead2)
                    {
                        if (fillRatio < (double)cropPercent1)
                        {
                            result = ((creature.leadership <= 70) ? 35 : 30);
                        }
                        else if (fillRatio < (double)cropPercent2)
                        {
                            result = ((creature.leadership <= 70) ? 30 : 25);
                        }
                        else if (fillRatio < (double)cropPercent3)
                        {
                            result = ((creature.leadership <= 50) ? 25 : 20);
                        }
                        else if (fillRatio < 1.0)
                        {
                            result = ((creature.leadership <= 50) ? 20 : 20);
                        }
                        else
                        {
                            result = 10;
                        }
                    }
                    else if (leadership > moreOnLead1)
                    {
                        if (fillRatio < (double)cropPercent1)
                        {
                            result = ((creature.leadership <= 70) ? 30 : 25);
                        }
                        else if (fillRatio < (double)cropPercent2)
                        {
                            result = ((creature.leadership <= 70) ? 25 : 20);
                        }
                        else if (fillRatio < (double)cropPercent3)
                        {
                            result = ((creature.leadership <= 70) ? 20 : 20);
                        }
                        else if (fillRatio < 1.0)
                        {
                            result = ((creature.leadership <= 50) ? 20 : 20);
                        }
                        else
                        {
                            result = 20;
                        }
                    }
                    else if (fillRatio < (double)cropPercent1)
                    {
                        result = ((creature.leadership <= 70) ? 25 : 20);
                    }
                    else if (fillRatio < (double)cropPercent2)
                    {
                        result = ((creature.leadership <= 70) ? 20 : 20);
                    }
                    else if (fillRatio < (double)cropPercent3)
                    {
                        result = ((creature.leadership <= 70) ? 20 : 20);
                    }
                    else if (fillRatio < 1.0)
                    {
                        result = ((creature.leadership <= 70) ? 20 : 20);
                    }
                    else
                    {
                        result = 20;
                    }
                    break;
                // Elite creatures split on a cost of 80 in the early buckets and on 60 in the
                // later ones, and every full-army case gives 10.
                case CreatureRareness.Elite:
                    if (leadership > moreOnLead2)
                    {
                        if (fillRatio < (double)cropPercent1)
                        {
                            result = ((creature.leadership <= 80) ? 25 : 20);
                        }
                        else if (fillRatio < (double)cropPercent2)
                        {
                            result = ((creature.leadership <= 80) ? 20 : 15);
                        }
                        else if (fillRatio < (double)cropPercent3)
                        {
                            result = ((creature.leadership <= 60) ? 15 : 10);
                        }
                        else if (fillRatio < 1.0)
                        {
                            result = ((creature.leadership <= 60) ? 10 : 10);
                        }
                        else
                        {
                            result = 10;
                        }
                    }
                    else if (leadership > moreOnLead1)
                    {
                        if (fillRatio < (double)cropPercent1)
                        {
                            result = ((creature.leadership <= 80) ? 20 : 15);
                        }
                        else if (fillRatio < (double)cropPercent2)
                        {
                            result = ((creature.leadership <= 80) ? 15 : 10);
                        }
                        else if (fillRatio < (double)cropPercent3)
                        {
                            result = ((creature.leadership <= 60) ? 10 : 10);
                        }
                        else if (fillRatio < 1.0)
                        {
                            result = ((creature.leadership <= 60) ? 10 : 10);
                        }
                        else
                        {
                            result = 10;
                        }
                    }
                    else if (fillRatio < (double)cropPercent1)
                    {
                        result = ((creature.leadership <= 80) ? 15 : 10);
                    }
                    else if (fillRatio < (double)cropPercent2)
                    {
                        result = ((creature.leadership <= 80) ? 10 : 10);
                    }
                    else if (fillRatio < (double)cropPercent3)
                    {
                        result = ((creature.leadership <= 80) ? 10 : 10);
                    }
                    else if (fillRatio < 1.0)
                    {
                        result = ((creature.leadership <= 60) ? 10 : 10);
                    }
                    else
                    {
                        result = 10;
                    }
                    break;
                // Legend stock ignores fillRatio: 5 in either upper leadership tier and 1 below
                // them.
                case CreatureRareness.Legend:
                    if (leadership > moreOnLead2)
                    {
                        if (fillRatio < (double)cropPercent1)
                        {
                            result = 5;
                        }
                        else if (fillRatio < (double)cropPercent2)
                        {
                            result = 5;
                        }
                        else if (fillRatio < (double)cropPercent3)
                        {
                            result = 5;
                        }
                        else if (fillRatio < 1.0)
                        {
                            result = 5;
                        }
                        else
                        {
                            result = 5;
                        }
                    }
                    else if (leadership > moreOnLead1)
                    {
                        if (fillRatio < (double)cropPercent1)
                        {
                            result = 5;
                        }
                        else if (fillRatio < (double)cropPercent2)
                        {
                            result = 5;
                        }
                        else if (fillRatio < (double)cropPercent3)
                        {
                            result = 5;
                        }
                        else if (fillRatio < 1.0)
                        {
                            result = 5;
                        }
                        else
                        {
                            result = 5;
                        }
                    }
                    else
                    {
                        result = 1;
                    }
                    break;
            }
            // Nothing here assigns startAmount or amount; the caller decides where the result is
            // stored.
            return result;
        }
    }
}
