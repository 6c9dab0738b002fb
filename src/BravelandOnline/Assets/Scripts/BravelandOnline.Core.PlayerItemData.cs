/*
 * Holds one owned item's state: its Item definition, level, amount and per-slot enchant timers.
 * Upgrade cost and level requirements are derived from the item's base and increase values.
 * Enchants live in one array that SetEnchant, GetEnchant and RemoveEnchant manage by slot name,
 * with SetEnchant replacing rather than duplicating an existing slot.
 */
using RalteNex;
using UnityEngine;

namespace BravelandOnline.Core
{
  public abstract class PlayerItemData : IPlayerItemData
  {
    public string name
    {
      get { return !!item ? item.className : null; }
    }
    public Item item { get; protected set; }
    public int level
    {
      get { return (int)_level; }
    }
    public int amount
    {
      get { return (int)_amount; }
    }

    /// <summary>
    /// Grows linearly with level: base 100, increase 50 and level 2 give 200.
    /// </summary>
    public int GetUpgradeCost()
    {
      return item.upgradeCostBase + level * item.upgradeCostIncrease;
    }

    /// <summary>
    /// Uses the same formula as GetCurrentMinLevel, but for level + 1, giving the requirement after
    /// one upgrade. With minLevel 5, an increase of 2 and level 2, the current minimum is 9 and the
    /// upgrade level is 11. Without a valid increase, both stay at minLevel.
    /// </summary>
    public int GetUpgradeLevel()
    {
      return item.minLevelIncrease.isValid ? item.minLevel + ((level + 1) * item.minLevelIncrease).Round() : item.minLevel;
    }

    public int GetCurrentMinLevel()
    {
      return item.minLevelIncrease.isValid ? item.minLevel + (level * item.minLevelIncrease).Round() : item.minLevel;
    }
    /// <summary>
    /// On a miss, data is set to a new empty PlayerItemEnchantData, so the out parameter is always
    /// assigned.
    /// </summary>
    public bool GetEnchant(string slot, out PlayerItemEnchantData data)
    {
      if (enchantData != null)
      {
        for (int i = 0; i < enchantData.Length; i++)
        {
          if (enchantData[i].name == slot)
          {
            data = enchantData[i];
            return true;
          }
        }
      }
      data = new PlayerItemEnchantData();
      return false;
    }
    public virtual bool RemoveEnchant(string slot)
    {
      if (enchantData != null)
      {
        for (var i = 0; i < enchantData.Length; i++)
        {
          if (enchantData[i].name == slot)
          {
            PPArray.RemoveAt(ref enchantData, i);
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Ignores an empty slot or a cooldown of zero or less. Otherwise it overwrites the entry with
    /// the same slot name in place, or appends a new one, or creates the array when none exists.
    /// </summary>
    public virtual void SetEnchant(string slot, long timestamp, float cooldown)
    {
      if (string.IsNullOrEmpty(slot) || cooldown <= 0)
        return;

      PlayerItemEnchantData data = new PlayerItemEnchantData();
      data.name = slot;
      data.clientTimestamp = timestamp;
      data.timeLeft = cooldown;
      if (enchantData != null)
      {
        for (var i = 0; i < enchantData.Length; i++)
        {
          if (enchantData[i].name == data.name)
          {
            enchantData[i] = data;
            return;
          }
        }
        PPArray.Append(ref enchantData, data);
        return;
      }
      enchantData = new PlayerItemEnchantData[] { data };
    }

    protected PlayerItemEnchantData[] enchantData;
    protected SecurityInt _amount = 0;
    protected SecurityInt _level = 0;

    protected PlayerItemData() { }
  }
}
