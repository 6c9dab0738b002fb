/*
 * Holds fish catch settings: a gold payout that grows with the player's level, and a weighted
 * table of catchable items gated by that level.
 */
using System;
using BravelandOnline.Core;
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
    public class FishData
    {
        public ItemFish[] items;
        public float cooldown;
        public int baseGold;
        public int goldPerLevel;

        public FishData()
        {
        }

        /// <summary>
        /// Example: baseGold 10, goldPerLevel 2 and player level 5 give 10 + 5 * 2 = 20.
        /// </summary>
        public int GoldForFish() => this.baseGold + GlobalSingleton<Player>.current.level * this.goldPerLevel;

        /// <summary>
        /// Weighted draw over the items whose level is at most the player's: the first loop sums
        /// their weights, and the second subtracts weights from the roll until the roll falls
        /// inside one. With eligible weights 5 and 3, the roll is 0 to 7. A roll of 6 skips the
        /// first (6 is not below 5), and the remainder 1 is below 3, so the second item is chosen.
        /// The out weight ends as that leftover roll, not as the item's weight.
        /// </summary>
        public ItemFish GeneratePossibleItem(out int weight)
        {
            ItemFish itemFish = new ItemFish();
            int num1 = 0;
            for (int index = 0; index < this.items.Length; ++index)
            {
                if (GlobalSingleton<Player>.current.level >= this.items[index].level)
                    num1 += this.items[index].weight;
            }
            weight = UnityEngine.Random.Range(0, num1);
            for (int index = 0; index < this.items.Length; ++index)
            {
                if (GlobalSingleton<Player>.current.level >= this.items[index].level)
                {
                    if (weight < this.items[index].weight)
                    {
                        itemFish.name = this.items[index].name;
                        itemFish.weight = this.items[index].weight;
                        break;
                    }
                    weight -= this.items[index].weight;
                }
            }
            return itemFish;
        }
    }
}
