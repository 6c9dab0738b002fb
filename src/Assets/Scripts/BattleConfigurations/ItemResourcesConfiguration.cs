/*
 * Holds a weighted list of item resources and a minimum and maximum drop count. FromJson returns
 * null instead of a partial configuration when the bounds are invalid or no entry is usable.
 * GenerateLoot draws one item-resource index in proportion to weight.
 */
using System.Collections.Generic;

using UnityEngine;
using LitJson;

using BravelandOnline.Core;


namespace BravelandOnline
{
	public class ItemResourcesConfiguration
	{
		private ItemResourcesConfiguration(List<ItemResourcesConfigurationItem> items)
		{
			this.items = items;
		}

		public ItemResourcesConfiguration(): this(new List<ItemResourcesConfigurationItem>())
		{
		}

		public int minItems
		{
			get;
			set;
		}

		public int maxItems
		{
			get;
			set;
		}

		public List<ItemResourcesConfigurationItem> items
		{
			get;
			private set;
		}


		public static ItemResourcesConfiguration FromJson(JObject loot)
		{
			if (loot == null)
				return null;
			
			int minItems = loot.Int("minItems"), maxItems = loot.Int("maxItems");

			// For example min 2 with max 1 is rejected, and so is any max of 0.
			if (minItems < 0 || maxItems <= 0 || maxItems < minItems)
				return null;

			var items = loot.Array("items");

			if (items == null || items.Count == 0)
				return null;
			
			List<ItemResourcesConfigurationItem> lootItems = null;
			
			// Entries are skipped when they are not objects, their id is not in the item-resource
			// table, or their weight is not positive.
			for (int i = 0; i < items.Count; i++)
			{
				var item = items[i].Object();
				if (item == null)
					continue;
				
				var itemResourceIndex = Tables.FindItemResourceIndex(item.String("id"));
				if (itemResourceIndex < 0)
					continue;
				
				var weight = item.Int("weight");
				if (weight <= 0)
					continue;

				if (lootItems == null)
					lootItems = new List<ItemResourcesConfigurationItem>(items.Count);
				
				lootItems.Add(new ItemResourcesConfigurationItem()
					{
						itemResourceIndex = itemResourceIndex,
						weight = weight
					});
			}

			if (lootItems == null)
				return null;

			return new ItemResourcesConfiguration(lootItems)
				{
					minItems = minItems,
					maxItems = maxItems
				};
		}

		public int GenerateLoot()
		{
			int weight = 0;
			
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].weight > 0)
					weight += items[i].weight;
			}

			if (weight == 0)
				return -1;

			// The integer roll excludes its upper bound; with weights 3 and 1 the total is 4,
			// rolls 0 to 2 pick the first entry and roll 3 picks the second.
			int poof = UnityEngine.Random.Range(0, weight);
			int index = -1;
			
			weight = 0;
			
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].weight == 0)
					continue;

				weight += items[i].weight;
				index = i;

				if (poof < weight)
					break;
			}

			return (index < 0) ? -1 : items[index].itemResourceIndex;
		}
	}
}
