/*
 * SimpleSpellData keeps fixed values. PlayerSpellData derives its level from its slice count
 * through the spell definition, and keeps Player.current.allCountSlice in step whenever slices are
 * added.
 */
using UnityEngine;

namespace BravelandOnline.Core
{
  public class SimpleSpellData : IPlayerSpellData
  {
    public SimpleSpellData(string name, int level = 0, int sliceCount = 0)
    {
      this.name = name;
      this.level = level;
      this.sliceCount = sliceCount;
    }
    public string name { get; private set; }
    public int level { get; private set; }
    public int sliceCount { get; private set; }
  }

  public class PlayerSpellData : IPlayerSpellData
  {
    public string name { get; private set; }
    public int level { get; private set; }
    public int sliceCount { get; private set; }

    protected PlayerSpellData(string name, int countSlice)
    {
      this.name = name;
      this.sliceCount = countSlice;
      UpdateLevel();
    }
    /// <summary>
    /// The level is -1 when no spell with this name is found.
    /// </summary>
    private void UpdateLevel()
    {
      var spell = Spell.Find(name);
      if (spell == null)
      {
        level = -1;
      }
      else
      {
        level = spell.GetLevelSpell(sliceCount);
      }
    }

    public void UpdateSlice(int amount)
    {
      if (amount < 0)
        return;
      Spell spell = Spell.Find(name);
      if (spell == null)
        return;
      // Removes the old count from the global total before changing it and adds the new count
      // after, so the total moves by exactly amount. For example, old count 4, total 10 and amount
      // 3 give sliceCount 7 and total 13. Negative amounts and unknown spells leave everything
      // unchanged.
      Player.current.allCountSlice -= sliceCount;
      sliceCount += amount;
      Player.current.allCountSlice += sliceCount;
      UpdateLevel();
    }
  }
}
