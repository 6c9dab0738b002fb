/*
 * Shows a duel opponent's profile: a centered row of faction icons with how many of each faction's
 * unlocked creatures the opponent has opened, a grid of their spells, their army slots with morale
 * and counts, and their rating. OnConfigure wires the close and hero buttons and then fills the
 * three sections in turn. player must be assigned before configuration, since the rating line
 * reads it without a null check. The faction section collects its widgets in _factions so a second
 * pass can measure and lay them out. The unit section fills _units and _creature so morale can be
 * computed over the whole army at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BravelandOnline;
using RalteNex;

public class ArmyProfilePopup : Popup
{
  private const string startIconSpriteFaction = "button_hero_";
  private const int SpacingSlots = 10;
  private const float MaxWidth = 810.0f;

  public PPButtonBase closeButton;
  public PPButtonBase heroButton;
  public PPSpriteBundle bundle;
  public Transform factionsSlots;
  public Transform spellsSlots;
  public Transform unitsSlots;
  public Color grayColor;
  public PPTextMesh ratingLabel;
  public ItemInfoPopupKind factionsPrototype;
  public BravelandOnline.SpellsProfileSlot spellsSlotPrototype;
  public ArmyProfileUnit unitSlotPrototype;
  public int spellsSpacingHeight = 130;
  public int spellsSpacingWeight = 123;

  List<ItemInfoPopupKind> _factions;
  CreatureMetadata[] _creature;
  ArmyProfileUnit[] _units;
  [System.NonSerialized]
  public BravelandOnline.Core.DuelsEnemy player;

  protected override void OnConfigure ()
  {
    closeButton.Tap = CloseHandler;
    // The hero button opens the hero profile popup taken from its ObjectReference, hands it the
    // same player and closes this one, so the two profiles swap rather than stack.
    heroButton.Tap = (PPButtonBase b) =>
    {
      var p = (HeroProfilePopup)Spawn(b.ObjectReference.GetComponent<Popup>());
      p.player = player;
      Close();
    };
    ConfigureFactions();
    ConfigureSpells();
    ConfigureUnits();
    ratingLabel.text = player.rating.ToString();
  }

  void ConfigureFactions ()
  {
    var factions = BravelandOnline.Core.Tables.GetSortedFactions();
    // The loop below skips index 0 of the sorted factions, so the list needs one less slot of
    // capacity. count keeps the full length so it can be indexed by the same i.
    _factions = new List<ItemInfoPopupKind>(factions.Length - 1);
    KeyValuePair<int, int>[] count = new KeyValuePair<int, int>[factions.Length];
    for (int i = 1; i < factions.Length; ++i) {
      if (!BravelandOnline.Core.Tables.IsFactionUnlockedForPlayer(factions[i].Id))
        continue;
      int factionCreaturesCount = CreatureMetadata.FindFilterSortUnlocked(
        (CreatureMetadata m) =>
        {
          return m.faction == factions[i].Id;
        }, null).Count;

      // The opened count is capped at the number of unlocked creatures in the faction, so the
      // label never shows more than the total. A faction missing from the player's data counts as
      // 0.
      int units = Mathf.Min(factionCreaturesCount, GetCountOpenedFactionUnits(factions[i].Id.ToString()));
      count[i] = new KeyValuePair<int, int>(units, factionCreaturesCount);
      var fac = (ItemInfoPopupKind)Instantiate(factionsPrototype);
      fac.opacityController.opacityController = opacityController;
      fac.ChangeBundle(bundle);
      fac.ChangeScale(new Vector2(1, 1));
      fac.Configure(startIconSpriteFaction + factions[i].Id, string.Format("{0}{1}", count[i].Key, "  "));
      Utilities.AttachTo(fac.transform, factionsSlots);

      // The count is gray when nothing is opened, in the legendary colour when only part is, and
      // in the positive colour when all are. For example, 7 of 12 shows a legendary "7" and 12 of
      // 12 shows a positive "12".
      Color c;

      if (count[i].Key == 0) {
        c = grayColor;
      } else {
        if (count[i].Key < count[i].Value) {
          c = CommonUI.current.legendaryColor;
        } else {
          c = CommonUI.current.positiveColor;
        }
      }
      // This replaces the plain text set by Configure with the coloured one. It has to happen
      // before the layout passes below, which measure the rendered text width.
      fac.value.text = string.Format("<color=#{0}>{1}</color>{2}", c.ToHex(), count[i].Key, "  ");
      this._factions.Add(fac);
    }
    // The first pass sums the row width: each entry adds its icon width, a 2-unit gap and its text
    // width, with SpacingSlots between entries. Text width is the renderer bounds divided by lossy
    // scale, giving local units.
    float spacing = 2.0f;
    float width = 0;
    for (int i = 0; i < this._factions.Count; ++i) {
      var spriteSize = this._factions[i].icon.GetSpriteArea();
      width += spriteSize.width;
      width += spacing;
      width += this._factions[i].value.GetComponent<Renderer>().bounds.size.x / this._factions[i].value.transform.lossyScale.x;
      if (i + 1 < this._factions.Count)
        width += SpacingSlots;
    }

    // The second pass walks left to right from -width/2 and places each icon and label at its own
    // center, so the row is centered on the container. For example, one icon 60 wide with text 40
    // wide gives width 102, the icon at -21 and the label at 31.
    var pos = Vector3.zero;
    pos.x -= width / 2;
    for (int i = 0; i < this._factions.Count; ++i) {
      var spriteSize = this._factions[i].icon.GetSpriteArea();
      pos.x += spriteSize.width / 2;
      this._factions[i].icon.transform.localPosition = pos;
      pos.x += spriteSize.width / 2 + spacing;

      float txtWidth = this._factions[i].value.GetComponent<Renderer>().bounds.size.x / this._factions[i].value.transform.lossyScale.x;
      pos.x += txtWidth / 2;
      this._factions[i].value.transform.localPosition = pos;
      pos.x += txtWidth / 2;
      if (i + 1 < this._factions.Count)
        pos.x += SpacingSlots;
    }

    // Rows wider than MaxWidth are shrunk uniformly; a 1000-unit row gets scale 0.81 so that it
    // fits in 810.
    if (width > MaxWidth) {
      factionsSlots.localScale = new Vector3(MaxWidth / width, MaxWidth / width, 1);
    }
  }

  void ConfigureSpells ()
  {
    // No grid is built for a missing player or for one without a faction.
    if (player == null || player.faction == CreatureFaction.Unknown)
      return;
    var info = (BravelandOnline.Core.IPlayerProvider)player;
    var pos = Vector3.zero;
    var spells = info.GetSpellNames();
    var slotsY = spells.Length;
    // Rows are stacked around y = 0 with spellsSpacingHeight between them, the last row lowest.
    // For 3 rows at height 130 they sit at -130, 0 and 130, with the first row highest.
    pos.y = -0.5f * spellsSpacingHeight * (slotsY - 1);
    for (int li = spells.Length - 1; li >= 0; --li) {
      int slotsX = spells[li].Length;
      // Each row is centered on its own length, so rows of different sizes all stay centered. For
      // example, 3 slots at width 123 go at -123, 0 and 123.
      pos.x = -0.5f * spellsSpacingWeight * (slotsX - 1);
      for (int i = 0; i < slotsX; i++) {
        var slot = (BravelandOnline.SpellsProfileSlot)Instantiate(spellsSlotPrototype);
        Utilities.AttachTo(slot.transform, spellsSlots, pos);

        var s = Spell.Find(spells[li][i]);
        // A slot receives the spell only when the player has it available. Otherwise both spell
        // and data are passed as null, which includes a name that matches no spell.
        var d = s ? info.GetAvailableSpell(s.className) : null;
        slot.Configure(d != null ? s : null, d, info);
        slot.opacityController.opacityController = opacityController;

        pos.x += spellsSpacingWeight;
      }
      pos.y += spellsSpacingHeight;
    }
  }

  void ConfigureUnits ()
  {
    if (player == null || player.army == null)
      return;

    // Only as many units are shown as there are child slot transforms; extra army entries are
    // ignored.
    var count = Mathf.Min(unitsSlots.childCount, player.army.Length);
    this._creature = new CreatureMetadata[count];
    var morales = new int[count];
    this._units = new ArmyProfileUnit[count];
    for (int i = 0; i < count; i++) {
      var unit = (ArmyProfileUnit)Instantiate(unitSlotPrototype);
      Utilities.AttachTo(unit.transform, unitsSlots.GetChild(i));
      unit.opacityController.opacityController = opacityController;
      var md = CreatureMetadata.Find(player.army[i].type);
      // If Find yields no creature, Set hides the slot and the morale loop below skips it.
      unit.Set(md);

      _units[i] = unit;
      _creature[i] = md;
    }

    // Morale is computed for the whole army at once against the player's faction, so it must run
    // after every slot is filled. The lambda lets the routine read entries by index from the
    // array.
    CreatureMetadata.CalculateMorale(player.faction, _creature, (i, @set) => ((CreatureMetadata[])@set)[i], morales);

    for (int i = 0; i < _units.Length; i++) {
      if (_units[i].creature == null)
        continue;
      CreatureProfession pr = _units[i].creature.profession;
      // The shown amount is limited by leadership: the player's leadership attribute for the
      // creature's profession, integer-divided by the creature's leadership cost. For example,
      // skill 250 and cost 30 allow 8, so an army entry of 10 shows 8.
      int skill = ((BravelandOnline.Core.IPlayerProvider)player).GetAttributeValue(CreatureMetadata.LeadershipAttributes[(int)pr]);
      int position = Mathf.Min(player.army[i].count, skill / _units[i].creature.leadership);

      // Inside a battle, the count is instead taken from the first CPU army entry of the same
      // creature class, if there is one.
      if (SingletonBehaviour<BattleScene>.current != null) {
        var ac = SingletonBehaviour<BattleScene>.current.cpuPlayer.totalArmy;
        for (int j = 0; j < ac.Count; j++) {
          if (ac[j].creature.metadata.className == _units[i].creature.className) {
            position = ac[j].count;
            break;
          }
        }
      }

      this._units[i].SetMorale(morales[i], position);
    }
  }

  BravelandOnline.Core.IPlayerSpellData GetSpell (string name)
  {
    if (player.spells == null)
      return null;

    for (int i = 0; i < player.spells.Length; ++i) {
      if (player.spells[i].name == name)
        return player.spells[i];
    }

    return null;
  }

  int GetCountOpenedFactionUnits (string faction)
  {
    // Returns the amount of the first entry whose faction string matches, or 0 when there is no
    // player, no data or no match.
    if (player == null || player.factionUnits == null)
      return 0;

    for (int i = 0; i < player.factionUnits.Length; ++i) {
      if (player.factionUnits[i].faction == faction)
        return player.factionUnits[i].amount;
    }

    return 0;
  }

  IEnumerator TimeCoroutine ()
  {
    while (true) {
      if (player == null)
        yield break;
      yield return null;
      player.endTimeBlessing -= Time.deltaTime;
    }
  }
}
