/*
 * An item whose level comes from the held amount, in powers of CountAmuletForUpgrade, and selects
 * an entry of Tables.allAmuletKind. That kind picks the localized title key and the icon sprite,
 * and for each attribute index a value from Tables.AmuletAttributesValue. FillAttributeIcons turns
 * those values into display icons, and GetAmountWoodAmulet inverts the level calculation.
 */
using UnityEngine;
using BravelandOnline;
using BravelandOnline.Core;
using RalteNex;
using System.Collections.Generic;

public class ItemAmulet : Item
{
	private const int MaxCountAttributes = 2;

	public string startIconSprite;

	public override string GetTitle(IPlayerItemData data, int level = -1)
	{
		// A level of -1 means the level is derived from the item data.
		if (level == -1)
		{
			level = GetLevelPlayerItem(data);
		}
		level = Mathf.Clamp(level, 0, Tables.allAmuletKind.Length - 1);
		// Builds the key as Items.<className><kind>.Title after clamping the level.
		return Localization.GetMessage("Items." + this.className + Tables.allAmuletKind[level] + ".Title");
	}

	public override void ShowHint(IPlayerItemData itemData)
	{
		CommonUI.current.MakeItemAccessoryInfoPopup(itemData, this, -1, false, 0);
	}

	public override string GetIconSprite(IPlayerItemData data, int level = -1)
	{
		if (level == -1)
		{
			level = GetLevelPlayerItem(data);
		}
		// Not clamped here: an out-of-range level falls back to the base icon.
		if (level < 0 || level >= Tables.allAmuletKind.Length)
		{
			return base.GetIconSprite(data);
		}
		return startIconSprite + Tables.allAmuletKind[level];
	}

	public override int GetValueAttributes(int number, IPlayerItemData data, int level = -1)
	{
		if (number < 0 || number >= this.attributes.Length)
		{
			return 0;
		}
		// Attribute indices with no row in the table use the base value; the others read their row
		// at the clamped level.
		if (number >= Tables.AmuletAttributesValue.Length)
		{
			return base.GetValueAttributes(number, data);
		}
		if (level == -1)
		{
			level = GetLevelPlayerItem(data);
		}
		level = Mathf.Clamp(level, 0, Tables.AmuletAttributesValue[number].Length - 1);
		return Tables.AmuletAttributesValue[number][level];
	}

	public override void FillAttributeIcons(List<ItemAttributeIcon> target, IPlayerItemData data, int level = -1)
	{
		if (attributes == null || attributes.Length == 0)
		{
			return;
		}
		for (int i = 0; i < attributes.Length; i++)
		{
			float extraOffset = 0;

			// Leadership attributes get 50 extra display offset.
			if (System.Array.IndexOf(CreatureMetadata.LeadershipAttributes, attributes[i].attribute) >= 0)
			{
				extraOffset += 50;
			}

			var value = GetValueAttributes(i, data, level).ToString();

			var icon = new ItemAttributeIcon
			{
				icon = Tables.Attributes[(int)attributes[i].attribute].Icon,
				value = value,
				extraOffset = extraOffset,
			};
			target.Add(icon);
		}
	}

	public override int GetLevelPlayerItem(IPlayerItemData data, int amountWood = 0)
	{
		// Uses data.amount when positive, else amountWood. Each division by CountAmuletForUpgrade
		// adds a level: with 3 per upgrade, amount 10 goes 10, 3, 1 and gives level 2. The result
		// is clamped to the valid kinds.
		int value = (data != null && data.amount > 0) ? data.amount : amountWood;
		int level = 0;
		while (value >= Tables.CountAmuletForUpgrade)
		{
			value /= Tables.CountAmuletForUpgrade;
			level++;
		}
		level = Mathf.Clamp(level, 0, Tables.allAmuletKind.Length - 1);
		return level;
	}

	public override int GetMaxLevelUpdate()
	{
		return Tables.allAmuletKind.Length - 1;
	}

	/// <summary>
	/// Index of the kind whose name matches, or -1.
	/// </summary>
	public int GetLevelAmulet(string name)
	{
		for (int i = 0; i < Tables.allAmuletKind.Length; i++)
		{
			if (Tables.allAmuletKind[i].ToString() == name)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// CountAmuletForUpgrade raised to the clamped level: level 2 with 3 per upgrade gives 9, the
	/// smallest amount GetLevelPlayerItem maps to level 2.
	/// </summary>
	public static int GetAmountWoodAmulet(int level)
	{
		level = Mathf.Clamp(level, 0, Tables.allAmuletKind.Length - 1);
		int result = 1;
		for (int i = 0; i < level; i++)
		{
			result *= Tables.CountAmuletForUpgrade;
		}
		return result;
	}
}
