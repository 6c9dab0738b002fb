/*
 * Defines the base for spells: battle actions kept as prefabs under the Resources folder "Spells".
 * Find loads a prefab, and Instantiate clones it, marks it as the faction hero ability when the
 * faction table names it, parents it and calls Configure with the player's data. A static palette
 * of every spell prefab is loaded once and sorted by school, tier and name, so that
 * GetSpellsOrdered can binary-search it by school and FindFilterSort can filter it. Consume raises
 * the rune cost, records the cast round and updates battle statistics. Cooldowns are counted in
 * rounds from the current BattleScene round and that recorded round.
 */
using System;
using System.Collections.Generic;
using BravelandOnline;
using BravelandOnline.Core;
using System.Linq;
using FixMath.NET;
using RalteNex;
using UnityEngine;
using UnityEngine.Serialization;

using Debug = UnityEngine.Debug;

public abstract class Spell : AnimatedActionBase
{
	public SpellSchool school;

	[FormerlySerializedAs("runeCost")]
	public int baseCost;

	/// <summary>
	/// Extra rune cost added for each earlier cast. With baseCost 3 and overheat 2, the third cast
	/// costs 3 + 2×2 = 7.
	/// </summary>
	public int overheat;

	[SerializeField]
	[FormerlySerializedAs("levelsOld")]
	private SpellLevelInfo[] _levelsOld;

	/// <summary>
	/// Ascending thresholds that GetLevelSpell compares against a count; maxLevel is the last
	/// index.
	/// </summary>
	public int[] levels;

	public PPSpriteBundle[] preloadSpriteBundles;

	public string[] preloadSounds;

	/// <summary>
	/// Static cache shared by every Spell. EnsurePalette fills it on first use.
	/// </summary>
	private static Spell[] _palette;

	private List<PPSound> _preloadedSounds;

	[NonSerialized]
	private SpellDescription[] _descriptions;

	[NonSerialized]
	private int? _roundCasted;

	public abstract bool RequiresTargeting();

	public int tier = 1;

	public override string className
	{
		get
		{
			return base.name;
		}
	}

	public IPlayerSpellData data { get; private set; }

	public bool isHeroAbility { get; set; }

	public int initialCooldown { get; set; }

	public int cooldown { get; set; }

	public string title
	{
		get
		{
			return Localization.GetMessage("Spells." + base.name + ".Title");
		}
	}

	public int timesCasted { get; private set; }

	public int runeCost
	{
		get
		{
			// Hero abilities cost no runes; their limit is their cooldown instead.
			return (!isHeroAbility) ? (baseCost + timesCasted * overheat) : 0;
		}
	}

	public int maxLevelOld
	{
		get
		{
			// Gives -1 for an empty array.
			return _levelsOld.Length - 1;
		}
	}

	public int maxLevel
	{
		get
		{
			return levels.Length - 1;
		}
	}

	/// <summary>
	/// Returns the index just before the first threshold above countSlice. With levels {0,5,10}, a
	/// count of 7 stops at i=2 and gives 1, and a count of 12 finds none and gives maxLevel 2. If
	/// levels[0] already exceeds the count, or levels is empty, the result is 0.
	/// </summary>
	public int GetLevelSpell(int countSlice)
	{
		int result = 0;
		for (int i = 0; i < levels.Length; i++)
		{
			if (levels[i] > countSlice)
			{
				result = Mathf.Max(0, i - 1);
				return result;
			}
		}
		return Mathf.Max(0, maxLevel);
	}

	/// <summary>
	/// Caches the SpellDescription components on first call. The localized text then passes through
	/// each of them in component order, and each one replaces its own placeholders.
	/// </summary>
	public string GetDescription(int level, int playerLevel)
	{
		if (_descriptions == null)
		{
			_descriptions = GetComponents<SpellDescription>();
		}
		string text = Localization.GetMessage("Spells." + base.name + ".Description");
		for (int i = 0; i < _descriptions.Length; i++)
		{
			text = _descriptions[i].ProcessDescription(level, playerLevel, text);
		}
		return text;
	}

	/// <summary>
	/// Returns the prefab's component, not a clone. Returns null for a null or empty name or a
	/// missing prefab.
	/// </summary>
	public static Spell Find(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		GameObject gameObject = (GameObject)Resources.Load("Spells/" + name);
		if (gameObject == null)
		{
			return null;
		}
		return gameObject.GetComponent<Spell>();
	}

	public static Spell Instantiate(string name, IPlayerSpellData data, Transform parent, BattlePlayerBase player)
	{
		Spell spell = Spell.Find(name);
		if (!spell)
		{
			return null;
		}
		return spell.Instantiate(data, parent, player);
	}

	/// <summary>
	/// Hero abilities show their current remaining cooldown rounds. A spell that the player's
	/// faction lists as its hero ability, but which was not instantiated as one, shows the table's
	/// full cooldown. Every other spell shows its rune cost, with a null icon.
	/// </summary>
	public void GetCostInfoDisplay(IPlayerProvider player, out int cost, out string icon)
	{
		if (isHeroAbility)
		{
			cost = GetCooldownRounds();
			icon = "clock_buttons";
		}
		else if (player != null && Tables.Factions[(int)player.faction].heroAbility.id == className)
		{
			cost = Tables.Factions[(int)player.faction].heroAbility.cooldown;
			icon = "clock_buttons";
		}
		else
		{
			cost = runeCost;
			icon = null;
		}
	}

	/// <summary>
	/// The palette is sorted by school, so the school's spells form one run: from the first index
	/// of school up to the first index of school+1. BinarySearchFirst gives a negative complement
	/// when there is no match, hence the ~num2. If the school spans indices 4..8, then num=4,
	/// num2=9 and length=5. The returned slice views the shared palette array.
	/// </summary>
	public static Slice<Spell> GetSpellsOrdered(SpellSchool school, SpellSchool mainSchool)
	{
		Spell[] spells = EnsurePalette();
		int num = Utilities.BinarySearchFirst<Spell, int>(spells, (int)school, new BinarySearchComparer<Spell, int>((Spell s, int v) => (int)s.school - v));
		if (num < 0)
		{
			return new Slice<Spell>(null, 0, 0);
		}
		int num2 = Utilities.BinarySearchFirst<Spell, int>(spells, (int)school + 1, new BinarySearchComparer<Spell, int>((Spell s, int v) => (int)s.school - v));
		if (num2 < 0)
		{
			num2 = ~num2;
		}
		int length = num2 - num;
		if (length <= 0)
		{
			return new Slice<Spell>(null, 0, 0);
		}
		if (school == mainSchool)
		{
			return new Slice<Spell>(spells, num, length);
		}
		// Outside the main school, the first entry of the run (the lowest tier after sorting) is
		// left out. In the example above that gives indices 5..8.
		return new Slice<Spell>(spells, num + 1, length - 1);
	}

	/// <summary>
	/// The first pass only counts matches so the list can be sized exactly. The second pass adds
	/// them, which means filter is called twice per spell. Both passes skip "Rage.FuriosityOld",
	/// and a null filter accepts every spell.
	/// </summary>
	public static List<Spell> FindFilterSort(Predicate<Spell> filter, Comparison<Spell> sort)
	{
		EnsurePalette();
		int num = 0;
		List<Spell> list;
		for (int i = 0; i < _palette.Length; i++)
		{
            if (_palette[i].name != "Rage.FuriosityOld")
            {
                if (filter == null || filter(_palette[i]))
                {
                    num++;
                }
            }
			
		}
		list = new List<Spell>(num);
		for (int j = 0; j < _palette.Length; j++)
		{
            if (_palette[j].name != "Rage.FuriosityOld")
            {
                if (filter == null || filter(_palette[j]))
                {
                    list.Add(_palette[j]);
                }
            }
			
		}
		if (sort != null)
		{
			list.Sort(sort);
		}
		return list;
	}

	private static Spell[] EnsurePalette()
	{
		if (_palette != null)
		{
			return _palette;
		}
		_palette = Resources.LoadAll<Spell>("Spells");
		// Ordered by school, then tier, then name. IfZero falls through to the next key on a tie.
		Array.Sort(_palette, (Spell a, Spell b) => Utilities.IfZero(Utilities.IfZero((int)a.school - (int)b.school, a.tier - b.tier), a.name.CompareTo(b.name)));
		return _palette;
	}

	public Spell Instantiate(IPlayerSpellData data, Transform parent, BattlePlayerBase player)
	{
		Spell spell = UnityEngine.Object.Instantiate<Spell>(this);
		// Unity names clones with a "(Clone)" suffix. Restoring the name keeps className, which
		// returns the name, matching faction hero ability ids and localization keys.
		spell.name = base.name;
		if ((bool)player && player.player != null)
		{
			Tables.FactionSpecialSpellInfo heroAbility = Tables.Factions[(int)player.player.faction].heroAbility;
			if (heroAbility.id == this.className)
			{
				spell.isHeroAbility = true;
				spell.initialCooldown = heroAbility.initialCooldown;
				spell.cooldown = heroAbility.cooldown;
			}
		}
		Transform transform = spell.transform;
		transform.parent = parent;
		transform.localPosition = Vector3.zero;
		transform.localScale = Vector3.one;
		// Configure runs last, so it sees the final parent and hero-ability flags. It throws when
		// data is null.
		spell.Configure(data, player);
		return spell;
	}

	public virtual void Configure(IPlayerSpellData data, BattlePlayerBase player)
	{
		if (data == null)
		{
			throw new ArgumentNullException("data");
		}
		this.data = data;
		SetPlayer(player);
	}

	public override bool IsAvailable()
	{
		return GetCooldownRounds() == 0 && player.CheckSpellAvailable(this);
	}

	public override int GetChargesLeft()
	{
		return -1;
	}

	public override float GetCooldown()
	{
		// Before the first cast, initialCooldown is the denominator; after it, cooldown is.
		int num = ((!_roundCasted.HasValue) ? initialCooldown : cooldown);
		if (num == 0)
		{
			return 0f;
		}
		int cooldownRounds = GetCooldownRounds();
		if (cooldownRounds == 0)
		{
			return 0f;
		}
		// Gives the fraction of cooldown left. With cooldown 3, a cast in round 4 and current
		// round 5, 2 rounds remain, giving 2/3.
		return (float)cooldownRounds / (float)num;
	}

	public override bool Consume()
	{
		// Captured before timesCasted++ raises the cost of the next cast, so consumedRunes records
		// what this cast cost.
		int num = runeCost;
		player.ConsumeSpell(this);
		_roundCasted = SingletonBehaviour<BattleScene>.current.currentRound;
		timesCasted++;
		SendMessage("OnSpellConsume", SendMessageOptions.DontRequireReceiver);
		// Statistics are gathered only for side 0. A spell in a non-target table counts once per
		// side; otherwise each living stack on the decision's target tile counts once. Hero
		// abilities and untargeted decisions add nothing per tile.
		if (player != null && (int)player.side == 0)
		{
			string text = "PvE";
			if (SingletonBehaviour<BattleScene>.current.configuration != null && SingletonBehaviour<BattleScene>.current.configuration is DuelBattleConfiguration)
			{
				text = "PvP";
			}
			GlobalSingleton<PlatformExtrasManager>.current.LogUseSpell(text, (GlobalSingleton<Player>.current.level >= 14) ? "high" : "low", this.className);
			IntVector2? target = SingletonBehaviour<BattleScene>.current.decision.target;
			List<CreatureStack> list = SingletonBehaviour<BattleScene>.current.cpuPlayer.aliveArmy;
			List<CreatureStack> list2 = SingletonBehaviour<BattleScene>.current.userPlayer.aliveArmy;
			SingletonBehaviour<BattleScene>.current.userPlayer.consumedRunes += num;
			SingletonBehaviour<BattleScene>.current.SendBattleStats();
			if (list != null)
			{
				if (Array.IndexOf(Tables.SpellsEnemyNonTarget, SingletonBehaviour<BattleScene>.current.decision.name) != -1)
				{
					SingletonBehaviour<BattleScene>.current.spellsAppliedEnemy++;
				}
				else
				{
					foreach (CreatureStack item in list)
					{
						if (!target.HasValue || isHeroAbility)
						{
							continue;
						}
						if (item.tile.tileX == target.Value.x && item.tile.tileY == target.Value.y)
						{
							SingletonBehaviour<BattleScene>.current.spellsAppliedEnemy++;
						}
					}
				}
			}
			if (list2 != null)
			{
				if (Array.IndexOf(Tables.SpellsAllyNonTarget, SingletonBehaviour<BattleScene>.current.decision.name) != -1)
				{
					SingletonBehaviour<BattleScene>.current.spellsAppliedAlly++;
				}
				else
				{
					foreach (CreatureStack item2 in list2)
					{
						if (!target.HasValue || isHeroAbility)
						{
							continue;
						}
						if (item2.tile.tileX == target.Value.x && item2.tile.tileY == target.Value.y)
						{
							SingletonBehaviour<BattleScene>.current.spellsAppliedAlly++;
						}
					}
				}
			}
		}
		// Consume always returns false.
		return false;
	}

	public override Fix64 GetAverageDamage(CreatureStack enemy)
	{
		return Fix64.Zero;
	}

	public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
	{
		from = ((!(owner != null)) ? null : owner.tile);
		return 0;
	}

	public override bool CanRetaliate()
	{
		return false;
	}

	public override bool CanProvokeRetaliation(CreatureStack retaliator)
	{
		return false;
	}

	/// <summary>
	/// Sound handles requested here are kept so that OnDestroy can release each of them. Null
	/// bundles and empty sound names are skipped.
	/// </summary>
	protected virtual void Awake()
	{
		if (preloadSpriteBundles != null && preloadSpriteBundles.Length > 0)
		{
			for (int num = preloadSpriteBundles.Length - 1; num >= 0; num--)
			{
				if (!(preloadSpriteBundles[num] == null))
				{
					preloadSpriteBundles[num].Preload();
				}
			}
		}
		if (preloadSounds == null || preloadSounds.Length <= 0)
		{
			return;
		}
		_preloadedSounds = new List<PPSound>(preloadSounds.Length);
		for (int num2 = preloadSounds.Length - 1; num2 >= 0; num2--)
		{
			if (!string.IsNullOrEmpty(preloadSounds[num2]))
			{
				_preloadedSounds.Add(GlobalSingleton<PPSoundManager>.current.RequestSound(preloadSounds[num2]));
			}
		}
	}

	protected virtual void OnDestroy()
	{
		if (_preloadedSounds != null)
		{
			for (int num = _preloadedSounds.Count - 1; num >= 0; num--)
			{
				GlobalSingleton<PPSoundManager>.current.ReleaseSound(_preloadedSounds[num]);
			}
			_preloadedSounds.Clear();
		}
	}

	public int GetCooldownRounds()
	{
		int currentRound = SingletonBehaviour<BattleScene>.current.currentRound;
		if (!_roundCasted.HasValue)
		{
			// Before the first cast, with initialCooldown 2: round 1 gives 2, and round 3 or later
			// gives 0.
			return Mathf.Max(0, initialCooldown + 1 - currentRound);
		}
		// After a cast in round 4 with cooldown 3, round 6 gives 3 - 2 = 1. The result is never
		// below 0.
		return Mathf.Max(0, cooldown - (currentRound - _roundCasted.Value));
	}
}
