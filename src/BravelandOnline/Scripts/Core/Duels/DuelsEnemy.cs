/*
 * Builds a duel opponent from JSON and exposes it through the player, spell and item provider
 * interfaces, so code written against those interfaces can run on an opponent; examples are
 * attribute calculation and rune counts. DuelsEnemy.Read parses the top-level fields. It hands
 * spells to DuelsEnemySpell.Read or ReadArray and items to DuelsEnemyEquippedItems.Read, dropping
 * entries those readers reject. Each list is first sized to the input and filled without gaps,
 * then trimmed with Array.Resize, or set to null when no valid entry remained.
 */
using System;
using UnityEngine;
using LitJson;
using RalteNex;

namespace BravelandOnline.Core
{
  public class DuelsEnemySpell : IPlayerSpellData
  {
    private DuelsEnemySpell() { }

    public string name
    {
      get;
      private set;
    }

    public int level
    {
      get;
      private set;
    }

    public int sliceCount
    {
      get;
      private set;
    }

    /// <summary>
    /// Builds a spell at level 0, with the slice count of its first level threshold. Returns null
    /// for an empty or unknown id.
    /// </summary>
    public static DuelsEnemySpell MakeDefault(string id)
    {
      if (string.IsNullOrEmpty(id))
        return null;
      var spell = Spell.Find(id);
      if (!spell)
        return null;
      return new DuelsEnemySpell()
      {
        name = spell.className,
        level = 0,
        sliceCount = spell.levels[0]
      };
    }

    /// <summary>
    /// Reads one entry of the "spells" object, whose key is the spell id and whose value must be an
    /// integer level. The level is clamped to 0..maxLevel, and the slice count is taken from that
    /// level's threshold: with maxLevel 3, a stored 7 becomes level 3 with spell.levels[3] slices.
    /// The name stored is the spell's className, not the raw key.
    /// </summary>
    public static DuelsEnemySpell Read(string id, JValue data)
    {
      if (string.IsNullOrEmpty(id) || data == null || data.ValueType != JValueType.Int)
        return null;

      var spell = Spell.Find(id);
      if (!spell)
        return null;

      DuelsEnemySpell ret = new DuelsEnemySpell()
      {
        name = spell.className,
        level = Mathf.Clamp(data.Int(), 0, spell.maxLevel),
      };
      ret.sliceCount = spell.levels[ret.level];

      return ret;
    }

    /// <summary>
    /// Reads the array form, in which each element is an object with "id", "sliceCount" and an
    /// optional "level". Elements that are null, lack an id or name an unknown spell are skipped.
    /// The name stored is the id exactly as given.
    /// </summary>
    public static DuelsEnemySpell[] ReadArray(JArray data)
    {
      DuelsEnemySpell[] result = null;
      if (data != null && data.Count > 0)
      {
        result = new DuelsEnemySpell[data.Count];
        int i = 0;
        for (var j = 0; j < data.Count; j++)
        {
          if (data[j] == null)
            continue;

          var id = data[j].String("id");
          if (string.IsNullOrEmpty(id))
            continue;

          var s = Spell.Find(id);
          if (s == null)
            continue;

          // The slice count is clamped between 0 and the top threshold, levels[maxLevel].
          result[i] = new DuelsEnemySpell()
          {
            name = id,
            sliceCount = Mathf.Clamp(data[j].Int("sliceCount"), 0, s.levels[s.maxLevel])
          };
          // An explicit level wins and is clamped; without one, the level is derived from the
          // clamped slice count.
          JValue level = data[j].Value("level");
          if (level != null)
          {
            result[i].level = Mathf.Clamp(level.Int(), 0, s.maxLevel);
          }
          else
          {
            result[i].level = s.GetLevelSpell(result[i].sliceCount);
          }
          i++;
        }
        if (i == 0)
          result = null;
        else
          if (i < result.Length)
          Array.Resize(ref result, i);
      }
      return result;
    }
  }

  public class DuelsEnemyEquippedItems : IPlayerItemData
  {
    private Item _item;

    private DuelsEnemyEquippedItems() { }

    public string name
    {
      get;
      private set;
    }

    public int level
    {
      get;
      private set;
    }

    public int amount
    {
      get;
      private set;
    }

    /// <summary>
    /// Resolves the item by name on first access and caches it. A falsy cached reference triggers
    /// another lookup, so an unknown name is looked up again on every access.
    /// </summary>
    public Item item
    {
      get
      {
        return _item ? _item : _item = Item.Find(name);
      }
    }

    /// <summary>
    /// Rejects an entry that is not an object, lacks a name, names an unknown item, has a negative
    /// level or has an amount of zero or less.
    /// </summary>
    public static DuelsEnemyEquippedItems Read(JValue json)
    {
      var obj = json.Object();
      if (obj == null)
        return null;
      string name = obj.String("name");
      int level = obj.Int("level");
      int amount = obj.Int("amount");
      if (string.IsNullOrEmpty(name) || !Item.Find(name) || level < 0 || amount <= 0)
        return null;
      return new DuelsEnemyEquippedItems()
      {
        name = name,
        level = level,
        amount = amount,
      };
    }
  }

  public class DuelsEnemy : IPlayerProvider, ISpellProvider, IItemProvider
  {
    public DuelsEnemy() { }

    public int version
    {
      get;
      set;
    }

    public bool isBot
    {
      get;
      set;
    }

    public int id
    {
      get;
      set;
    }

    public int rating
    {
      get;
      set;
    }

    public int xp
    {
      get;
      set;
    }

    public int level
    {
      get;
      set;
    }

    public float endTimeBlessing
    {
      get;
      set;
    }

    public string name
    {
      get;
      set;
    }

    public string clanName
    {
      get;
      set;
    }

    public DuelsEnemyUnit[] army
    {
      get;
      set;
    }

    public CreatureFaction faction
    {
      get;
      set;
    }

    public string skinId
    {
      get;
      set;
    }

    public DuelsEnemySpell[] spells
    {
      get;
      set;
    }

    public DuelsFactionUnit[] factionUnits
    {
      get;
      set;
    }

    public DuelsEnemyEquippedItems[] items
    {
      get;
      set;
    }

    public int runes
    {
      get;
      set;
    }

    public JObject extra
    {
      get;
      set;
    }

    /// <summary>
    /// Forces the level to at least 1, replaces a blank name with a localized placeholder and a
    /// blank clan name with "-", and reads runes from the "mana" key.
    /// </summary>
    public static DuelsEnemy Read(JValue data, bool adaptData)
    {
      DuelsEnemy result = new DuelsEnemy();

      result.version = data.Int("version");
      result.isBot = data.Bool("isBot");
      result.id = data.Int("id");
      result.level = Mathf.Max(1, data.Int("level"));
      result.xp = data.Int("xp");
      result.endTimeBlessing = data.Float("endTimeBlessing");

      string name = data.String("name");
      if (PPText.IsNullOrWhiteSpace(name)) {
        name = Localization.GetMessage("DuelsConfiguration.UnknownEnemy");
      }

      result.name = name;

      string clanName = data.String("clanName");
      if (PPText.IsNullOrWhiteSpace(clanName)) {
        clanName = "-";
      }
      result.clanName = clanName;
      result.rating = data.Int("rating");
      result.runes = data.Int("mana");

      JArray array = data.Array("army");
      // Army entries are value types filled in place, one per array element, with no filtering.
      if (array != null && array.Count > 0)
      {
        result.army = new DuelsEnemyUnit[array.Count];
        for (var i = 0; i < array.Count; i++)
        {
          JValue u = array[i];
          result.army[i].type = u.String("id");
          result.army[i].count = u.Int("count");
        }
      }


      // Parses the faction case-insensitively. An unknown name throws inside the try and the
      // exception is swallowed, leaving faction at its default and skinId unset. When
      // "currentSkin" is missing, the skin falls back to the faction name plus "Common".
      string faction = data.String("faction");
      try
      {
        if (!string.IsNullOrEmpty(faction))
        {
          result.faction = (CreatureFaction)Enum.Parse(typeof(CreatureFaction), faction, true);
          result.skinId = data.String("currentSkin") ?? (result.faction.ToString() + "Common");
        }
      }
      catch { }

      // The "spells" object (id to level) takes precedence; "spellsArray" is read only when that
      // object is missing or empty.
      var spells = data.Object("spells");
      JArray spellsArray;
      if (spells != null && spells.Count > 0)
      {
        DuelsEnemySpell[] spelss = new DuelsEnemySpell[spells.Count];
        int i = 0;
        foreach (var p in spells)
        {
          DuelsEnemySpell s = DuelsEnemySpell.Read(p.Key, p.Value);
          if (s == null)
            continue;
          spelss[i] = s;
          i++;
        }
        if (i == 0)
          spelss = null;
        else
          if (i < spelss.Length)
          Array.Resize(ref spelss, i);
        result.spells = spelss;
      }
      else
        if ((spellsArray = data.Array("spellsArray")) != null)
      {
        result.spells = DuelsEnemySpell.ReadArray(spellsArray);
      }

      // Faction counts keep only entries with a non-empty key and an integer value.
      var factionUnits = data.Object("creatureFactionCount");
      if (factionUnits != null && factionUnits.Count > 0)
      {
        DuelsFactionUnit[] fac = new DuelsFactionUnit[factionUnits.Count];
        int facInd = 0;
        foreach (var u in factionUnits)
        {
          if (string.IsNullOrEmpty(u.Key) || u.Value.ValueType != JValueType.Int)
            continue;
          fac[facInd] = new DuelsFactionUnit()
          {
            faction = u.Key,
            amount = u.Value.Int(),
          };
          facInd++;
        }
        if (facInd == 0)
          fac = null;
        else
          if (facInd < fac.Length)
          Array.Resize(ref fac, facInd);
        result.factionUnits = fac;
      }

      JArray equippedItems = data.Array("equippedItems");
      if (equippedItems != null && equippedItems.Count > 0)
      {
        DuelsEnemyEquippedItems[] eqArray = new DuelsEnemyEquippedItems[equippedItems.Count];
        int i = 0;
        for (var j = 0; j < equippedItems.Count; j++)
        {
          DuelsEnemyEquippedItems data2 = DuelsEnemyEquippedItems.Read(equippedItems[j]);
          if (data2 == null)
            continue;
          eqArray[i] = data2;
          i++;
        }
        if (i == 0)
          eqArray = null;
        else
          if (i < eqArray.Length)
          Array.Resize(ref eqArray, i);
        result.items = eqArray;
      }

      result.extra = data.Object("extra");

      // When adaptData is set and the enemy has spells, this makes sure the faction's hero ability
      // spell is present. If it is missing, it is built at level 0 and placed first, ahead of the
      // parsed spells. The faction enum value indexes Tables.Factions directly.
      if (adaptData && result.spells != null)
      {
        var autoSpell = Tables.Factions[(int)result.faction].heroAbility.id;
        if (!string.IsNullOrEmpty(autoSpell))
        {
          if (result.spells.Length == 0)
          {
            var t = DuelsEnemySpell.MakeDefault(autoSpell);
            if (t != null)
            {
              result.spells = new DuelsEnemySpell[] { t };
            }
          }
          else
          {
            bool f = false;
            for (int i = 0; i < result.spells.Length; i++)
            {
              if (result.spells[i].name == autoSpell)
              {
                f = true;
                break;
              }
            }
            if (!f)
            {
              var t = DuelsEnemySpell.MakeDefault(autoSpell);
              if (t != null)
              {
                DuelsEnemySpell[] merged = new DuelsEnemySpell[result.spells.Length + 1];
                merged[0] = t;
                if (result.spells.Length > 0)
                  result.spells.CopyTo(merged, 1);
                result.spells = merged;
              }
            }
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Returns the first item whose resolved definition sits in the requested slot, skipping items
    /// whose name does not resolve.
    /// </summary>
    IPlayerItemData IItemProvider.GetEquippedItem(PlayerItemSlot slot)
    {
      if (items == null)
        return null;
      for (int i = 0; i < items.Length; i++)
      {
        if (items[i] != null && (!!items[i].item) && items[i].item.slot == slot)
          return items[i];
      }
      return null;
    }

    /// <summary>
    /// An unknown attribute yields 0. Otherwise every attribute is computed into a fresh buffer on
    /// each call, and the value at this attribute's table position is returned.
    /// </summary>
    int IPlayerProvider.GetAttributeValue(PlayerAttribute attr)
    {
      int i = Array.IndexOf(Tables.PlayerAttributes, attr);
      if (i < 0)
        return 0;
      int[] attributes = new int[Tables.PlayerAttributes.Length];
      Player.CalculateAttributesValues(this, attributes);
      return attributes[i];
    }

    IPlayerSpellData ISpellProvider.GetAvailableSpell(string name)
    {
      if (spells == null)
        return null;
      for (int i = 0; i < spells.Length; i++)
      {
        if (spells[i] != null && spells[i].name == name)
          return spells[i];
      }
      return null;
    }

    /// <summary>
    /// Spell names come from the faction table, so GetLearnedSpellCount counts only those faction
    /// spells that appear in the enemy's list.
    /// </summary>
    string[][] ISpellProvider.GetSpellNames()
    {
      return Tables.Factions[(int)faction].spellsName;
    }
  }
}
