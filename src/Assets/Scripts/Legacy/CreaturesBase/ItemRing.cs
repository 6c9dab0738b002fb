/*
 * A ring item whose level comes from the held amount, in powers of CountRingForUpgrade, and
 * selects an entry of Tables.allRingKind. That kind gives the localized title key, the icon "Ring"
 * plus the kind, and the first attribute's value from Tables.RingAttributesValue; other attributes
 * use base values. title and GetIconSprite taking only a level give the same results without item
 * data.
 */
using UnityEngine;
using System.Collections.Generic;
using BravelandOnline;
using BravelandOnline.Core;
using RalteNex;

public class ItemRing : Item
{
	public override string GetTitle(IPlayerItemData data, int level = -1)
	{
		if (level == -1)
		{
			level = GetLevelPlayerItem(data);
		}
		level = Mathf.Clamp(level, 0, Tables.allRingKind.Length - 1);
		return Localization.GetMessage("Items." + this.className + Tables.allRingKind[level].ToString() + ".Title");
	}

	/// <summary>
	/// Same key as GetTitle for an explicit level, which is clamped first.
	/// </summary>
	public string title(int level)
	{
		level = Mathf.Clamp(level, 0, Tables.allRingKind.Length - 1);
		return Localization.GetMessage("Items." + this.className + Tables.allRingKind[level].ToString() + ".Title");
	}

	public override string GetIconSprite(IPlayerItemData data, int level = -1)
	{
		if (level == -1)
		{
			level = GetLevelPlayerItem(data);
		}
		// Not clamped here: an out-of-range level falls back to the base icon.
		if (level < 0 || level >= Tables.allRingKind.Length)
		{
			return base.GetIconSprite(data);
		}
		return "Ring" + Tables.allRingKind[level];
	}

	public override void ShowHint(IPlayerItemData itemData)
	{
		CommonUI.current.MakeItemAccessoryInfoPopup(itemData, this, -1, false, 0);
	}

	public string GetIconSprite(int level)
	{
		if (level < 0 || level >= Tables.allRingKind.Length)
		{
			// An out-of-range level returns an empty string, not the base icon.
			return string.Empty;
		}
		return "Ring" + Tables.allRingKind[level];
	}

	public override int GetValueAttributes(int number, IPlayerItemData data, int level = -1)
	{
		if (number < 0 || number >= this.attributes.Length)
		{
			return 0;
		}
		// Only attribute 0 scales with the ring level.
		if (number >= 1)
		{
			return base.GetValueAttributes(number, data);
		}
		if (level == -1)
		{
			level = GetLevelPlayerItem(data);
		}
		level = Mathf.Clamp(level, 0, Tables.allRingKind.Length - 1);
		return Tables.RingAttributesValue[level];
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
		// Uses data.amount when positive, else amountWood. Each division by CountRingForUpgrade
		// adds a level: with 4 per upgrade, amount 20 goes 20, 5, 1 and gives level 2. The result
		// is clamped to the valid kinds.
		int value = (data != null && data.amount > 0) ? data.amount : amountWood;
		int level = 0;
		while (value >= Tables.CountRingForUpgrade)
		{
			value /= Tables.CountRingForUpgrade;
			level++;
		}
		level = Mathf.Clamp(level, 0, Tables.allRingKind.Length - 1);
		return level;
	}

	public override int GetMaxLevelUpdate()
	{
		return Tables.allRingKind.Length - 1;
	}
}
