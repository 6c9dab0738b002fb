/*
 * Holds static item data loaded from prefabs: level, slot, cost, upgrade settings, attribute
 * bonuses, and effect components picked by item level. A static palette loads every Item under the
 * Items resource folder once, sorted by class name, so lookups by name use a binary search. Effect
 * helpers filter the item's ItemEffect components by their activation level range to build
 * descriptions. Attribute bonuses grow by upgrade level, and FillAttributeIcons turns them into
 * colored icon values for the UI.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using BravelandOnline;
using BravelandOnline.Core;
using RalteNex;
using LitJson;

[Serializable]
public class ItemAttributeBonus
{
    public PlayerAttribute attribute;
    public int baseValue;
    public int upgradeValue;

    /// <summary>
    /// Bonus grows linearly: level 3 with upgradeValue 4 adds 12.
    /// </summary>
    public int GetUpgradeBonus(int level)
    {
        return level * upgradeValue;
    }

    public int GetUpgradeDelta (int level)
    {
        // The two terms cancel to upgradeValue at any level, e.g. level 3 and value 4 give 12 - 8
        // = 4.
        return level * upgradeValue - (level - 1) * upgradeValue;
    }

    public int GetValue(int level)
    {
        // Example: base 10, upgrade 3, level 2 gives 10 + 6 = 16.
        return baseValue + GetUpgradeBonus(level);
    }
}

[Serializable]
public class ItemAttributeIcon {
    public string icon;							// attribute sprite name
    public string value;
    public float	extraOffset;				// offset used for horizontal alignment
}

/// <summary>
/// Provides static information about item.
/// </summary>
public class Item : MonoBehaviour
{
	// color, cost, etc.

	public int					minLevel		= 1;
	public int					greatness		= -1;
	public PPSpriteBundle		iconBundle;
	[PPSpriteProperty ("@iconBundle")]
	public string				iconSprite;

	public PlayerItemSlot		slot;
	public ItemCostCurrency		costCurrency;
	public int					cost;
    public bool					isGreat;
    public ItemTier 			tier;

    public int					upgradeCostBase;
    public int					upgradeCostIncrease;
    public int					upgradeLevels = 5;
    public Fraction 			minLevelIncrease = new Fraction(0, 1);

    public ItemAttributeBonus[]	attributes;
	public string 				stateTag;						// for different items that has same sprite as attacment (same item among all levels)

    [NonSerialized] private CreatureStackEffectBuilder[]	_effects;
    [NonSerialized] private CraftingResourceItem			_resource;

	// accessors

    public string className { get {	return name; } }
    /// <summary>
    /// Title and description are localization keys built from the class name, e.g.
    /// "Items.&lt;className&gt;.Description".
    /// </summary>
    public string description { get { return Localization.GetMessage("Items." + className + ".Description"); } }

    public virtual bool hasHint { get { return true; } }
    
    // virtual

    public virtual string GetIconSprite(IPlayerItemData data = null, int level = -1) {
        return iconSprite;
    }

    public virtual string GetTitle(IPlayerItemData data = null, int level = -1)
    {
        return Localization.GetMessage("Items." + className + ".Title");
    }

    public virtual int GetValueAttributes(int number, IPlayerItemData data, int level = -1)
    {
        // Attribute indexes out of range give 0; a level of -1 means the level of the player's
        // copy.
        if (number < 0 || number >= attributes.Length)
            return 0;
        if (level == -1)
            level = GetLevelPlayerItem(data);
        return attributes[number].GetValue(level);
    }
    
    public virtual int GetLevelPlayerItem(IPlayerItemData data, int amount = 0) {
        // Players holding no copy count as level 0, whatever level the data stores.
        return (data != null && data.amount > 0) ? data.level : 0;
    }
    
    public virtual void ShowHint(IPlayerItemData itemData)
    {
        int upgradeLevel = GetLevelPlayerItem(itemData);
        CommonUI.current.MakeItemInfoPopup(itemData, this, upgradeLevel, false);
    }

    public virtual int GetMaxLevelUpdate()
    {
        return upgradeLevels;
    }

    public static Item Find (string name) {
		if (string.IsNullOrEmpty (name))
			return null;
		EnsurePalette ();
		// Relies on the palette being sorted by class name in EnsurePalette; returns null when no
		// item has that name.
		int i = _palette.BinarySearchFirst (name, ItemBinarySearchComparer);
		if (i < 0)
			return null;
		return _palette [i];
	}

	public static List<Item> FindFilterSort (Predicate<Item> filter, Comparison<Item> sort = null) {
		EnsurePalette ();
		var ret = null as List<Item>;
		if (filter != null) {
			// First pass counts matches so the result list is allocated at its final size; a null
			// filter copies the whole palette.
			int	n = 0;
			for (int i = 0; i < _palette.Length; i++)
				if (filter (_palette [i]))
					++n;
			ret = new List<Item> (n);
			for (int i = 0; i < _palette.Length; i++)
				if (filter (_palette [i]))
					ret.Add (_palette [i]);
		} else
			ret = new List<Item> (_palette);
		if (sort != null)
			ret.Sort (sort);
		return ret;
	}

	private static Item[] _palette;
	private static BinarySearchComparer<Item, string> ItemBinarySearchComparer = (item, value) => item.className.CompareTo (value);
	private static Comparison<Item> ItemClassNameComparison = (a, b) => a.className.CompareTo (b.className);

	/// <summary>
	/// Loads the items on first use only; later calls reuse the sorted array.
	/// </summary>
	private static void EnsurePalette () {
		if (_palette != null)
			return;
		var items = Resources.LoadAll<Item> ("Items");
		Array.Sort (items, ItemClassNameComparison);
		_palette = items;
	}


	// effects

    public CreatureStackEffectBuilder[] FilterEffects(CreatureStackEffectBuilder[] effects, int level, bool baseOnly)
    {
        var list = new List<CreatureStackEffectBuilder>();
		int minLevelFrom = int.MaxValue;
        CreatureStackEffectBuilder baseEffect = null;
        foreach (var src in effects)
        {
            var effect = src as ItemEffect;
            if (effect == null)
                continue;
			if (baseOnly) {
				if (effect.activatableLevelFrom < minLevelFrom) {
					baseEffect = src;
                    minLevelFrom = effect.activatableLevelFrom;
				}
			} else {
				// select all effects that are activated by current item level
                if (effect.activatableLevelFrom <= level && level <= effect.activatableLevelTo)
					list.Add(src);
			}
        }

        if (baseEffect != null)
            list.Add(baseEffect);
        
        return list.ToArray();
    }

	// return all effects whose activation range includes level
    public CreatureStackEffectBuilder[] GetEffects(int level)
    {
        _effects = FilterEffects(GetComponents<CreatureStackEffectBuilder>(), level, false); 
        return _effects;
    }

    /// <summary>
    /// Sorts the item effects by activation start and picks the first starting above the given
    /// level; e.g. level 2 with starts 1, 3 and 5 gives nextLevel 3. With none, nextLevel stays -1
    /// and the text is empty.
    /// </summary>
    public string GetNextEffectDescription(int level,  out int nextLevel) {

        var newLevel = level + 1;
        nextLevel = -1;
        var effects = GetComponents<CreatureStackEffectBuilder>();
        List <CreatureStackEffectBuilder> list = new List<CreatureStackEffectBuilder>();
        foreach (var src in effects)
        {
            var effect = src as ItemEffect;
            if (effect == null)
                continue;
            list.Add(src);
        }

        list.Sort((CreatureStackEffectBuilder a, CreatureStackEffectBuilder b) =>
            (a as ItemEffect).activatableLevelFrom.CompareTo((b as ItemEffect).activatableLevelFrom));

        var effect1 = null as ItemEffect;
        foreach (var src in list) {
            var effect = src as ItemEffect;
            if (effect.activatableLevelFrom >= newLevel) {
                nextLevel = effect.activatableLevelFrom;
                effect1 = effect;
                break;
            }
        }

        if (effect1 == null)
            return string.Empty;
        return effect1.GetDescription;
    }

    public string GetDescriptionItemEffects(int level, bool baseOnly)
    {
		// Overwrites the cached effect array also written by GetEffects; descriptions are joined
		// with newlines.
		_effects = FilterEffects (GetComponents<CreatureStackEffectBuilder> (), level, baseOnly);
		if (_effects == null || _effects.Length == 0)
			return string.Empty;
		var sb = new StringBuilder ();
		for (int i = 0; i < _effects.Length; ++i) {
			var effect = _effects [i] as ItemEffect;
			if (effect == null)
				continue;
			if (sb.Length > 0)
				sb.Append ("\n");
			sb.Append (effect.GetDescription);
		}
		return sb.ToString ();
	}


    // craftin resoruce
    public CraftingResourceItem GetResource ()
	{
		// Created once per item, so every recipe cost using this item shares one
		// CraftingResourceItem.
		return _resource ?? (_resource = new CraftingResourceItem (this));
	}

    public virtual void FillAttributeIcons (List<ItemAttributeIcon> target, IPlayerItemData data, int level = -1) {
        if (attributes == null || attributes.Length == 0)
            return;

        if (level == -1)
            level = GetLevelPlayerItem(data);

        for (int i = 0; i < attributes.Length; i++) {
			float extraOffset = 0f;
			// Leadership attributes get an extra 50 horizontal offset for alignment.
			if (Array.IndexOf (CreatureMetadata.LeadershipAttributes, attributes [i].attribute) >= 0)
				extraOffset += 50;
			string value;
            // Values are green when upgrades raise them and red when they lower them; at level 0
            // the base value is shown without color.
            int bonus = level > 0 ? attributes[i].GetUpgradeBonus(level) : 0;
            if (bonus > 0)
                value = "<color=#080>" + (attributes[i].baseValue + bonus).ToString() + "</color>";
            else if (bonus < 0)
                value = "<color=#800>" + (attributes[i].baseValue + bonus).ToString() + "</color>";
            else
                value = attributes[i].baseValue.ToString();
            
			var item = new ItemAttributeIcon {
				icon = Tables.Attributes[(int)attributes [i].attribute].Icon,
                value = value, 
				extraOffset = extraOffset
			};
            target.Add(item);
        }
    }
}
