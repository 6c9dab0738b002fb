/*
 * Wraps one of the player's PlayerUnitData entries as a ShopItem that buys one more of that unit.
 * Price, icon and limit come from the creature metadata found by the unit's name. Buying is
 * allowed while the held amount is below the creature's maximum.
 */
using BravelandOnline.Core;
using LitJson;
using PPTech;
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace BravelandOnline
{
	public class PlayerUnitShopItem : ShopItem
	{
		public PlayerUnitData data
		{
			get;
			private set;
		}

		public CreatureMetadata creature
		{
			get;
			private set;
		}

		public PlayerUnitShopItem(PlayerUnitData data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			this.data = data;
			// Throws if no metadata matches, so every other member can use creature without a
			// check.
			this.creature = CreatureMetadata.Find(data.name);
			if (!this.creature)
			{
				throw new ArgumentException("Creature not found", "data");
			}
		}

		public override ShopItemIconInfo GetIcon()
		{
			ShopItemIconInfo icon = base.GetIcon();
			icon.position = ShopItemIconPosition.Bottom;
			icon.sprite = this.creature.iconSprite;
			icon.bundle = this.creature.iconSpriteBundle;
			return icon;
		}

		public override string GetComment()
		{
			int maxCreatures = this.creature.GetMaxCreatures();
			// At the maximum the held amount is green, otherwise white, for example
			// "<color=#6f6>5</color>/5".
			if (this.data.amount >= maxCreatures)
			{
				return string.Format("<color=#6f6>{0}</color>/{1}", this.data.amount.ToString(), maxCreatures.ToString());
			}
			return string.Format("<color=#fff>{0}</color>/{1}", this.data.amount.ToString(), maxCreatures.ToString());
		}

		public override int GetCost()
		{
			// Prices the next single unit from the amount already held.
			return this.creature.GetCost(this.data.amount, 1);
		}

		public override bool CanBeBought()
		{
			int maxCreatures = this.creature.GetMaxCreatures();
			return this.data.amount < maxCreatures;
		}

		public override IEnumerator Buy()
		{
			// Raises the held amount before the base purchase runs.
			this.data.amount++;
			return base.Buy();
		}

		public override bool HasHint()
		{
			return true;
		}

		public override IEnumerator ShowHint()
		{
			UnitInfoShortPopup popup = CommonUI.current.MakeUnitInfoPopup(this.creature);
			// Unity's null check turns false once the popup is destroyed, so the hint lasts until
			// the popup closes.
			while (popup)
			{
				yield return null;
			}
			yield break;
		}

		public override JValue GetLog()
		{
			return new JObject
			{
				{
					"type",
					"unit"
				},
				{
					"unit",
					new JObject
					{
						{
							"id",
							this.creature.className
						},
						{
							"count",
							1
						}
					}
				}
			};
		}
	}
}
