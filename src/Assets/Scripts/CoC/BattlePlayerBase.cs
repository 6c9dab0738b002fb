/*
 * One side of a battle: it holds rune counters, builds its army from child stack builders, creates
 * the hero at a spot, applies faction, item and skin effects to its own creatures, and picks AI or
 * player input for each decision. Most battle hooks are virtual and do nothing or return null
 * here, so a derived player overrides only the ones it needs. LoadArmy and AddCreature draw from
 * BattleScene.current.random, so a battle scene must be current when they run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BravelandOnline;
using BravelandOnline.Core;
using RalteNex;

public class BattlePlayerBase : MonoBehaviour
{

  public static bool unlimitedSpells;

  public PlayerSide side;

  public PlayerLocation location;

  /// <summary>
  /// True for every location except Left and LeftBottom, so Right and Center face left.
  /// </summary>
  public bool lookLeft
  {
    get
    {
      return location != PlayerLocation.Left && location != PlayerLocation.LeftBottom;
    }
  }

  /// <summary>
  /// Any side other than Player or Ally is shown as hostile.
  /// </summary>
  public bool redIndication
  {
    get
    {
      return side != PlayerSide.Player && side != PlayerSide.Ally;
    }
  }

  public int maxRunes;

  public int runes;

  public int consumedRunes;

  public int startDiamonds;

  public virtual int level
  {
    get
    {
      // Without a player provider the level counts as 1.
      return player != null ? player.level : 1;
    }
  }

  protected BattleHero _hero;

  public string skinId { get; set; }

  [NonSerialized]
  public List<int> refillMana = new List<int>();

  [NonSerialized]
  public List<int> refillDiamonds = new List<int>();

  [SerializeField]
  protected Spell[] availableSpells;

  /// <summary>
  /// Both army lists are created here, so they exist before any Unity callback runs.
  /// </summary>
  public BattlePlayerBase()
  {
    totalArmy = new List<CreatureStack>();
    aliveArmy = new List<CreatureStack>();
  }

  public virtual bool hasSpecialButton
  {
    get
    {
      return false;
    }
  }

  public virtual bool isSpecialButtonAvailable
  {
    get
    {
      return false;
    }
  }

  /// <summary>
  /// Only the reward logic is used: on a win it grants half the learned spell count, rounded down,
  /// capped by the room left below the profile's max. Example: 5 learned spells, max 10, 9 runes
  /// gives a reward of 2 capped to 1.
  /// </summary>
  public static void TransferRunesToPlayer(int runes, int maxRunes, int startRunes)
  {
    Player player = Player.current;
    int learnedSpells = Mathf.Max(0, player.GetLearnedSpellCount());
    int reward = BattleResult.win ? learnedSpells / 2 : 0;
    player.AddRunes(Mathf.Min(player.GetMaxRunes() - player.runes, reward));
  }

  public virtual void Configure()
  {
  }

  public virtual void Initialize(SpellsButton specialButton)
  {
  }

  /// <summary>
  /// Rebuilds totalArmy from child builders. Each accepted builder gets a new object holding a
  /// CreatureStack, placed at the builder's position under its parent, with the built creature
  /// parented beneath it and the object named after the creature's metadata class name.
  /// </summary>
  public void LoadArmy()
  {
    totalArmy.Clear();
    foreach (CreatureStackBuilderBase i in GetComponentsInChildren<CreatureStackBuilderBase>())
    {
      // Builders that are inactive in the hierarchy, or whose Configure returns false, add
      // nothing.
      if (!i.gameObject.activeInHierarchy || !i.Configure(this))
      {
        continue;
      }
      GameObject go = new GameObject();
      CreatureStack s = go.AddComponent<CreatureStack>();
      go.transform.position = i.transform.position;
      go.transform.parent = i.transform.parent;
      Creature c = i.ConfigureStack(s, this);
      go.name = c.GetComponent<CreatureMetadata>().className;
      c.transform.position = go.transform.position;
      c.transform.parent = go.transform;
      s.creature = c;
      totalArmy.Add(s);
    }
    ProcessLoadedArmy(totalArmy);
    // aliveArmy is refilled after the ProcessLoadedArmy hook, so it holds the same stacks as
    // totalArmy, including any changes the hook made.
    aliveArmy.Clear();
    if (aliveArmy.Capacity < totalArmy.Count)
    {
      aliveArmy.Capacity = totalArmy.Count;
    }
    aliveArmy.AddRange(totalArmy);
    foreach (CreatureStack i in totalArmy)
    {
      i.Initialize(this);
      // The sort key comes from the battle's seeded random, so the number and order of these calls
      // shift every later roll.
      i.randomSort = BattleScene.current.random.Range(int.MinValue, int.MaxValue);
    }
  }

  /// <summary>
  /// Adds a stack mid-battle to both lists; unlike LoadArmy, it reparents the stack under this
  /// player and skips ProcessLoadedArmy.
  /// </summary>
  public void AddCreature(CreatureStack stack)
  {
    stack.transform.parent = transform;
    totalArmy.Add(stack);
    aliveArmy.Add(stack);
    stack.Initialize(this);
    stack.randomSort = BattleScene.current.random.Range(int.MinValue, int.MaxValue);
  }

  public List<CreatureStack> totalArmy { get; private set; }

  public List<CreatureStack> aliveArmy { get; private set; }

  public IPlayerProvider player { get; protected set; }

  public int runesPurchaseCount { get; protected set; }

  /// <summary>
  /// Loads the "SpriteBundles/" resource named base plus "-" plus faction name; for example,
  /// "Frame" with no player gives "SpriteBundles/Frame-Unknown". An empty or null base name returns
  /// null.
  /// </summary>
  public PPSpriteBundle GetSpriteBundle(string baseName)
  {
    if (string.IsNullOrEmpty(baseName))
    {
      return null;
    }
    CreatureFaction faction = player != null ? player.faction : CreatureFaction.Unknown;
    string spriteBundleName = baseName + "-" + faction.ToString();
    return Resources.Load<PPSpriteBundle>("SpriteBundles/" + spriteBundleName);
  }

  /// <summary>
  /// The price rises by one with each purchase: the first costs 1, the third costs 3.
  /// </summary>
  public virtual int GetBuyRuneCost()
  {
    return runesPurchaseCount + 1;
  }

  /// <summary>
  /// A hero needs a skin from skinId or, failing that, from the player provider; with neither, the
  /// spot is hidden and null is returned. The hero is attached at z -10 under the spot and mirrored
  /// on x for the Right location.
  /// </summary>
  public virtual BattleHero InitializeHero(BattleHeroSpot spot)
  {
    if (!spot)
    {
      return null;
    }
    if (string.IsNullOrEmpty(skinId))
    {
      if (player == null || string.IsNullOrEmpty(player.skinId))
      {
        spot.gameObject.SetActive(false);
        return null;
      }
    }
    if (string.IsNullOrEmpty(skinId))
    {
      skinId = player.skinId;
    }
    GameObject hero = new GameObject("BattleHero");
    hero.transform.AttachTo(spot.transform, new Vector3(0, 0, -10));
    _hero = hero.AddComponent<BattleHero>();
    _hero.skinClassName = skinId;
    _hero.rareDelta = 0.25f;
    _hero.rareInterval = 4.5f;
    if (location == PlayerLocation.Right)
    {
      Vector3 scale = _hero.transform.localScale;
      scale.x *= -1;
      _hero.transform.localScale = scale;
    }
    return _hero;
  }

  public virtual Spell[] GetAvailableSpells()
  {
    // Returns a shared empty array rather than null, so callers can iterate the result directly.
    return availableSpells ?? EmptySpells;
  }

  public void CastSpellAnimation()
  {
    if (!_hero)
    {
      return;
    }
    _hero.SetUsingSpellAnimation();
  }

  public virtual IEnumerator ProcessSpecialButton(WaitingForPlayerActionState state)
  {
    return null;
  }

  public virtual void RefreshSpecialButton()
  {
  }

  public virtual void OnCreatureDamageTaken(CreatureStack target, ActionBase action, CreatureStack attacker, bool critical, AnimationSequence animationSequence)
  {
  }

  public virtual void OnCreatureDamageDealt(CreatureStack dealer, ActionBase action, CreatureStack receiver, bool critical, AnimationSequence animationSequence)
  {
  }

  /// <summary>
  /// AI decides for every side other than Player, when requireAi is set, or in AI battle mode if
  /// this player supports it; otherwise the player is asked to act.
  /// </summary>
  public virtual BattleStateBase GetDecisionState(BattleScene scene, CreatureStack currentStack, bool requireAi)
  {
    bool useAi = side != PlayerSide.Player || requireAi || (scene.aiBattleActivated && isAiBattleSupported);
    BattleStateBase state;
    if (useAi)
    {
      state = AILogicState.instance;
    }
    else
    {
      state = WaitingForPlayerActionState.instance;
    }
    return state;
  }

  public virtual bool CheckSpellAvailable(Spell spell)
  {
    return false;
  }

  public virtual Spell FindSpell(string name)
  {
    return null;
  }

  public virtual void ConsumeSpell(Spell spell)
  {
  }

  /// <summary>
  /// The gain is clamped to the room left: with max 5 and 3 runes, adding 4 adds 2 and returns 2. A
  /// purchase is counted even when the clamp leaves nothing to add. On the Player side the change
  /// is copied to the profile and saved at once.
  /// </summary>
  public virtual int AddRunes(int value, bool buy, AnimationSequence animationSequence)
  {
    value = Mathf.Min(maxRunes - runes, value);
    runes += value;
    if (buy)
    {
      runesPurchaseCount++;
    }
    if (side == PlayerSide.Player)
    {
      Player.current.AddRunes(value);
      LocalSave();
    }
    return value;
  }

  public virtual IEnumerator StartNewTurn()
  {
    return null;
  }

  /// <summary>
  /// Only stacks that started with this player receive its effects.
  /// </summary>
  public virtual void AddCreatureEffects(CreatureStack stack)
  {
    if (stack.startPlayer == this)
    {
      AddOwnCreatureEffects(stack);
    }
  }

  /// <summary>
  /// Effects are added in order: faction table entry, equipped items, then skin effects that pass
  /// CanAffect for the stack.
  /// </summary>
  public virtual void AddOwnCreatureEffects(CreatureStack stack)
  {
    if (player != null)
    {
      Tables.Factions[(int)player.faction].InitializeCreature(stack);
    }
    if (itemsProvider != null)
    {
      ApplyItemsEffects(itemsProvider, stack);
    }
    if (!string.IsNullOrEmpty(skinId))
    {
      SkinMetadata skin = SkinMetadata.Find(skinId);
      SkinMetadata metadata = skin;
      if (skin && metadata.effects != null)
      {
        for (int j = 0; j < metadata.effects.Length; j++)
        {
          SkinEffectMetadata effectMetadata = metadata.effects[j];
          if (!effectMetadata || !effectMetadata.CanAffect(metadata, stack))
          {
            continue;
          }
          stack.AddEffectToList(effectMetadata.CreateEffect(metadata));
        }
      }
    }
  }

  public virtual IEnumerator OnPlayerChange(BattlePlayerBase prevPlayer)
  {
    return null;
  }

  public virtual IEnumerator OnBeforeProcessDecision(BattleScene scene, BattleStateBase source, ref BattleDecision decision)
  {
    return null;
  }

  public virtual IEnumerator OnBeforeProcessCommand(BattleScene scene, BattleStateBase source, BattleImmediateCommand command)
  {
    return null;
  }

  public virtual IEnumerator OnBeforeWin(BattleScene scene, BattlePlayerBase winner, BattleWinMode mode)
  {
    return null;
  }

  public virtual IEnumerator OnWin(BattleScene scene, BattlePlayerBase winner)
  {
    return null;
  }

  public virtual Popup OnEscapePrompt(WaitingForPlayerActionState state, ref bool useDefaultLogic)
  {
    return null;
  }

  public static readonly Spell[] EmptySpells = new Spell[0];

  /// <summary>
  /// The first pass counts names the provider reports as available, and the second instantiates one
  /// spell prefab per such name under the owner's transform. Both passes use the same test, so the
  /// fill count matches the array length. A null provider or null name table yields an empty array.
  /// </summary>
  protected static void InstantiateSpells(ISpellProvider spellsProvider, BattlePlayerBase owner, out Spell[] availableSpells)
  {
    if (spellsProvider == null)
    {
      availableSpells = new Spell[0];
      return;
    }
    string[][] spellNames = spellsProvider.GetSpellNames();
    if (spellNames == null)
    {
      availableSpells = new Spell[0];
      return;
    }
    int n = 0;
    for (int si = 0; si < spellNames.Length; si++)
    {
      for (int sri = 0; sri < spellNames[si].Length; sri++)
      {
        var availableSpellData = spellsProvider.GetAvailableSpell(spellNames[si][sri]);
        if (availableSpellData == null)
        {
          continue;
        }
        n++;
      }
    }
    availableSpells = new Spell[n];
    n = 0;
    for (int si = 0; si < spellNames.Length; si++)
    {
      for (int sri = 0; sri < spellNames[si].Length; sri++)
      {
        var availableSpellData = spellsProvider.GetAvailableSpell(spellNames[si][sri]);
        if (availableSpellData != null)
        {
          Spell spellPrefab = Spell.Find(spellNames[si][sri]);
          availableSpells[n] = spellPrefab.Instantiate(availableSpellData, owner.transform, owner);
          n++;
        }
      }
    }
  }

  public virtual void LocalSave()
  {
    SaveManager.current.Save(Player.current, true);
  }

  public virtual bool isAiBattleSupported
  {
    get
    {
      return false;
    }
  }

  /// <summary>
  /// Reads six item slots from Tables.ItemSlots; empty slots are skipped, and each effect builder
  /// for the item's level is added if it can affect the stack.
  /// </summary>
  protected static void ApplyItemsEffects(IItemProvider itemProvider, CreatureStack stack)
  {
    if (itemProvider == null)
    {
      return;
    }
    for (int i = 0; i < 6; i++)
    {
      var itemSlot = Tables.ItemSlots[i];
      var item = itemProvider.GetEquippedItem(itemSlot);
      if (item == null)
      {
        continue;
      }
      var effectSpecs = item.item.GetEffects(item.level);
      foreach (CreatureStackEffectBuilder eb in effectSpecs)
      {
        if (!eb.CanAffect(stack))
        {
          continue;
        }
        stack.AddEffectToList(eb.CreateEffect());
      }
    }
  }

  /// <summary>
  /// By default the player provider also serves as the item provider and the spell provider.
  /// </summary>
  public virtual IItemProvider itemsProvider
  {
    get
    {
      return player;
    }
  }

  public virtual ISpellProvider spellProvider
  {
    get
    {
      return player;
    }
  }

  protected virtual void ProcessLoadedArmy(List<CreatureStack> army)
  {
  }

}
