/*
 * Runs one battle unit made of `count` identical creatures that share a single hit-point pool:
 * only the top creature's health is stored in `hitPoints`, and every other creature counts at the
 * full effective maximum. Effective attributes are cached and rebuilt from the creature's base
 * attributes plus each effect in `effects` whenever the cache is marked dirty. Damage flows from
 * TakeActionDamage through CalculateDamageValueWithEffects and CalculateDamageDataWithEffects,
 * where attacker effects run before defender effects. It then passes through the private
 * CalculateDamageData (attack factor and capped defense), ProcessDamageValueEffects and the
 * take-damage scripts, and ends by either recomputing count and top hit points or calling Die.
 * Initialize is expected to run before the display methods, because it creates the `indication`
 * object they all write to.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using FixMath.NET;
using LitJson;
using RalteNex;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class CreatureStack : FieldObject, IBattleSceneActor {
	/// <summary>
	/// Key looked up in perActionData by CheckRetaliate; while it is present for the current
	/// action, the stack does not retaliate.
	/// </summary>
	public const string DontRetaliateKey = "DontRetaliate";

	/// <summary>
	/// Living creatures in the stack; damage lowers it, healing can raise it, Die sets it to zero
	/// and Resurrect sets it anew.
	/// </summary>
	public int count;
	/// <summary>
	/// When true, TakeActionDamage and TakeRawDamage write a colored trace of each hit to the Unity
	/// console.
	/// </summary>
	public static bool debugDamage = false;

	/// <summary>
	/// Makes a second call to Initialize return without doing anything.
	/// </summary>
	private bool initialized;

	/// <summary>
	/// Retaliations made since the last InitializeTurn; Retaliate increments it and CheckRetaliate
	/// reads it when asked to check consumption.
	/// </summary>
	private int _retaliated;

	/// <summary>
	/// Dirty flag and cache for GetEffectiveAttributes; the cache is rebuilt on the next read after
	/// the flag is set.
	/// </summary>
	private bool _isDirty;
	private CreatureAttributes _attributes;
	// There can be up to two visualizations
	private CreatureStackEffect _currentVisualEffectTop;
	/// <summary>
	/// Whatever StartVisualization returned, kept so the same value can be handed back to
	/// StopVisualization.
	/// </summary>
	private object _currentVisualCookieTop;
	private CreatureStackEffectVisual _currentVisualTop;
	private CreatureStackEffect _currentVisualEffectBottom;
	private object _currentVisualCookieBottom;
	private CreatureStackEffectVisual _currentVisualBottom;
	/// <summary>
	/// Round of the most recent attacker-caused damage, used to decide whether
	/// consequentDamagesTaken continues or restarts.
	/// </summary>
	private int _lastRoundDamaged;

	//effective player is utilized during battle
	private Dictionary<string, object> _scriptData;
	/// <summary>
	/// Entries that live for one battle action only; see the perActionData getter.
	/// </summary>
	private Dictionary<string, object> _perActionData;
	private int _perActionDataNumber;
	/// <summary>
	/// Temporary owner; null whenever the stack belongs to its start player.
	/// </summary>
	private BattlePlayerBase _effectivePlayer;

	public CreatureStack()
	{
		// Stacks show their creature count unless the type is changed before Initialize reads it.
		indicationType = CreatureStackIndicationType.Count;
	}

	/// <summary>
	/// Count at initialization, later used as the ceiling for Resurrect-mode healing.
	/// </summary>
	public int startCount { get; private set; }
	public BattlePlayerBase startPlayer { get; private set; }
	public int? originalIndex { get; set; }
	public bool isSummoned { get; set; }

	#region Sorted Properties
	public int randomSort { get; set; }
	#endregion

	public int totalDamaged { get; set; }
	public int totalHealed { get; set; }
	public int hitPoints { get; set; }
	public Creature creature { get; set; }
	public CreatureStackIndicationType indicationType { get; set; }
	public bool showHealthBar { get; set; }
	public bool hasFinishedTurn { get; set; }
	public bool isWaiting { get; set; }
	public bool skipTurn { get; set; }
	public bool isDead { get; private set; }
	public bool diedOfMagic { get; private set; }
	public int actionPointsSpent { get; set; }
	public int speedPointsSpent { get; set; }
	public bool isPhantom { get; set; }
    public CreatureStackIndication indication { get; set; }
    public List<CreatureStackEffect> effects { get; set; }

	public BattlePlayerBase player
	{
		get
		{
				// The temporary owner wins when set, so army lists and colors follow
				// SetEffectivePlayer.
				return _effectivePlayer ? _effectivePlayer : startPlayer;
		}
	}

	public override FieldObjectType type
	{
		get
		{
			return FieldObjectType.Creature;
		}
	}

	public Dictionary<string, object> scriptData {
		// Created on first read and kept for the stack's lifetime.
		get { return _scriptData ?? (_scriptData = new Dictionary<string, object>()); }
	}

	/// <summary>
	/// The dictionary is tagged with the scene's action number and cleared on the first read during
	/// a later action, so a key set during action 5 is gone when read during action 6.
	/// </summary>
	public Dictionary<string, object> perActionData {
		get {
			if (_perActionData == null) {
				_perActionDataNumber = BattleScene.current.actionNumber;
				return _perActionData = new Dictionary<string, object>();
			}

			if (_perActionDataNumber != BattleScene.current.actionNumber) {
				_perActionDataNumber = BattleScene.current.actionNumber;
				_perActionData.Clear();
			}

			return _perActionData;
		}
	}

	public override bool isPassable
	{
		get
		{
			// Only dead stacks can be passed through; living ones block their tile.
			return isDead;
		}
	}

	/// <summary>
	/// Length of the current streak of attacker-caused hits in consecutive rounds; see the update
	/// in TakeActionDamage.
	/// </summary>
	public int consequentDamagesTaken
	{
		get;
		private set;
	}

	public int specialsAIDelay
	{
		get;
		set;
	}

    public int power {
        // Stack strength as creature count times the creature's leadership.
        get { return count * creature.metadata.leadership; }
    }

    public int totalHitPoints {
        // Whole remaining health pool: with count 5, effective max 10 and hitPoints 4 it is 4 × 10
        // + 4 = 44.
        get { return (count - 1)*GetEffectiveAttributes().maxHitPoints + hitPoints; }
    }

	public bool hasEffects
	{
		get { return (effects != null && effects.Count > 0); }
	}

	#region Initialization
	/// <summary>
	/// Records the start count and owner, binds the creature, fills the top creature's health and
	/// builds the on-field indication from the scene prototype.
	/// </summary>
	public void Initialize(BattlePlayerBase player)
	{
		if (initialized)
			return;

		initialized = true;

		startCount = count;
		startPlayer = player;
		// Draws the stack's initial AI delay for specials from the battle's own random source.
		specialsAIDelay = BattleScene.current.random.Range(0, 2);

		// Falls back to a Creature component found under this object when none was assigned.
		if (creature == null)
		{
			creature = GetComponentInChildren<Creature>();
		}

		// Assign the creature to this stack.
		if (creature != null)
		{
			creature.Initialize(this);
			creature.LookDefault();
			creature.SetIdle();
			// Reading effective attributes here also fills the cache, so the top creature starts
			// at its buffed maximum.
			hitPoints = GetEffectiveAttributes().maxHitPoints;
		}

		var indicationInstance = (GameObject)Instantiate(BattleScene.current.creatureStackIndicationPrototype);
		Transform t = transform;
		Vector3 pos = transform.position;
		// The indication is placed one unit off the stack along z and parented to it so it follows
		// the stack's movement.
		pos.z = pos.z - 1;
        Transform indicationInstanceTransform = indicationInstance.transform;
        indicationInstanceTransform.position = pos;
        indicationInstanceTransform.parent = t;

        indication = indicationInstance.GetComponent<CreatureStackIndication>();
		indication.SetRedIndication(this.player.redIndication);
		indication.SetCreatureInfo(this);
		indication.SetEffect(CreatureStackEffectIndication.None);
		// Each part's visibility follows indicationType and showHealthBar.
		indication.creatureCountOpacity.opacity = (indicationType == CreatureStackIndicationType.Count) ? 1.0f : 0.0f;
		indication.bossOpacity.opacity = (indicationType == CreatureStackIndicationType.Boss) ? 1.0f : 0.0f;
		indication.healthBar.opacity.opacity = (showHealthBar) ? 1.0f : 0.0f;
	}
	#endregion

	#region Move
	// Sets the position of the stack. Usually used on battle init and units
	// switch on the field.
	public void SetPosition(Vector2 position)
	{
		Transform t = transform;
		Vector3 pos = t.position;
		pos.x = position.x;
		pos.y = position.y;
		t.position = pos;
        // Depth comes from the field's mapping of y, so draw order follows the stack's vertical
        // position.
        creature.SetZ(BattleScene.current.field.GetZForY(pos.y), false);
    }
	#endregion

	public void SetAttributesDirty()
	{
		// Callers that change effects or base attributes set this so the next
		// GetEffectiveAttributes rebuilds the cache.
		_isDirty = true;
	}

	/// <summary>
	/// Returns the cached attributes, rebuilding them when dirty by copying the creature's base
	/// attributes and applying every effect in list order.
	/// </summary>
	public CreatureAttributes GetEffectiveAttributes()
	{
		bool contains = false;
		if (_attributes == null)
		{
			_attributes = new CreatureAttributes();
			_isDirty = true;
		}
		else
			contains = true;

		// Update dirty attributes.
		if (_isDirty)
		{
			// Keeps the gap between current health and the old maximum so a change of maximum
			// preserves damage taken: max 10 with 7 hit points (gap −3) becomes 12 when an effect
			// raises max to 15.
			int prevHitPointsDiff = 0;
			if (contains)
			{
				prevHitPointsDiff = hitPoints - _attributes.maxHitPoints;
			}

			_attributes.Assign(creature.attributes);
			int effectsCount = 0;
			if (effects != null)
			{
				effectsCount = effects.Count;
				for (int index = 0; index < effectsCount; index++)
				{
					effects[index].Affect(_attributes);
				}
			}

			// Skipped on the first build and for stacks at zero health; otherwise the result is
			// floored at 1 so a lowered maximum cannot kill the top creature.
			if (contains && hitPoints > 0)
			{
				hitPoints = Mathf.Max(1, _attributes.maxHitPoints + prevHitPointsDiff);
			}

		    _isDirty = false;
		}
		return _attributes;
	}

	/// <summary>
	/// Applies only effects whose type shares a bit with the mask, onto the caller's attribute
	/// object, leaving the cache untouched.
	/// </summary>
	public void ApplyEffectsToAttributes(CreatureAttributes attrs, CreatureStackEffectType types)
	{
		if (effects == null)
			return;

		for (int i = 0; i < effects.Count; i++)
		{
			if ((effects[i].type & types) != 0)
				effects[i].Affect(attrs);
		}
	}

	/// <summary>
	/// Zero after the turn is finished; otherwise effective speed minus points spent, never
	/// negative.
	/// </summary>
	public int GetActionPoints()
	{
		if (hasFinishedTurn)
			return 0;
		else
			return Mathf.Max(0, GetEffectiveAttributes().effectiveSpeed - actionPointsSpent);
	}

	/// <summary>
	/// Recomputes the effect icon and the top and bottom visuals from the current effect list and
	/// swaps visuals only when the chosen effect changes.
	/// </summary>
	public void RefreshEffectIndication() {
		var effectIndication = CreatureStackEffectIndication.None;
		var bottomVisual = (CreatureStackEffectVisual)null;
		var bottomEffect = (CreatureStackEffect)null;
		var topVisual = (CreatureStackEffectVisual)null;
		var topEffect = (CreatureStackEffect)null;

		if (effects != null) {
			// Every non-None indication that matches the first one found keeps it; the first
			// differing one switches the result to Both and ends the scan.
			for (var i = effects.Count - 1; i >= 0; i--) {
				var newIndication = effects[i].GetIndication();

				if (newIndication == CreatureStackEffectIndication.None)
					continue;

				if (effectIndication == CreatureStackEffectIndication.None)
					effectIndication = newIndication;
				else if (effectIndication != newIndication)
				{
					effectIndication = CreatureStackEffectIndication.Both;
					break;
				}
			}

			// Walking from the end and overwriting on each hit leaves the earliest effect in the
			// list that has a visual for each placement.
			for (var i = effects.Count - 1; i >= 0; i--) {
				var newVisual = effects[i].GetVisualization();
				if (newVisual != null) {
					if (newVisual.OnTop()) {
						topVisual = newVisual;
						topEffect = effects[i];
					} else {
						bottomVisual = newVisual;
						bottomEffect = effects[i];
					}
				}
			}
		}

		indication.SetEffect(effectIndication);

		// The old visual is stopped with its own cookie before the new one starts, and the cookie
		// is cleared when nothing replaces it.
		if (_currentVisualEffectTop != topEffect) {
			if (_currentVisualTop != null)
				_currentVisualTop.StopVisualization(_currentVisualCookieTop, this);

			_currentVisualEffectTop = topEffect;
			_currentVisualTop = topVisual;
			if (topVisual != null)
				_currentVisualCookieTop = topVisual.StartVisualization(this);
			else
				_currentVisualCookieTop = null;
		}

		if (_currentVisualEffectBottom != bottomEffect) {
			if (_currentVisualBottom != null)
				_currentVisualBottom.StopVisualization(_currentVisualCookieBottom, this);

			_currentVisualEffectBottom = bottomEffect;
			_currentVisualBottom = bottomVisual;
			if (bottomVisual != null)
				_currentVisualCookieBottom = bottomVisual.StartVisualization(this);
			else
				_currentVisualCookieBottom = null;
		}
	}
	
	/// <summary>
	/// Moves the stack to another owner for the battle; passing the start player reverts to it and
	/// is stored as null.
	/// </summary>
	public void SetEffectivePlayer(BattlePlayerBase player) {
		if (player == startPlayer)
			player = null;

		if (player == _effectivePlayer)
			return;

		var oldPlayer = this.player;
        var newPlayer = player ? player : startPlayer;

		// The stack moves into the new owner's lists only if the old owner's lists held it, so a
		// dead stack is not re-added to aliveArmy.
		if (oldPlayer.totalArmy.Remove(this))
            newPlayer.totalArmy.Add(this);

		if (oldPlayer.aliveArmy.Remove(this))
            newPlayer.aliveArmy.Add(this);

		_effectivePlayer = player;

        // The indication is recolored only when the two owners use different colors.
        if (oldPlayer.redIndication != newPlayer.redIndication)
			indication.SetRedIndication(newPlayer.redIndication);
	}

	/// <summary>
	/// Average damage of the creature's default action with no target, or zero when it has no
	/// default action.
	/// </summary>
	public Fix64 CalculateThreat() {
		var defaultAction = creature.GetDefaultAction();
		if (defaultAction == null)
			return Fix64.Zero;

		defaultAction.UpdateState();
		return defaultAction.GetAverageDamage(null);
	}

	/// <summary>
	/// Builds damage data from the action's stats scaled by attacker count, without effect hooks or
	/// logging; min 3 and max 5 with 10 attackers become 30–50 before the factor is applied.
	/// </summary>
	public static DamageData CalculateDamageData(CreatureStack defender, CreatureStack attacker, ActionBase action, ActionDamage damage, Fix64 factor)
	{
		if (attacker)
		{
			damage.minValue *= attacker.count;
			damage.maxValue *= attacker.count;
		}

		return CalculateDamageData(defender, attacker, action, damage.CreateDamageInput(factor), null, null);
	}

	/// <summary>
	/// Applies the attacker's damage factor and the defender's defense to a prepared input; Raw
	/// damage skips both, so only the input's own factor remains.
	/// </summary>
	private static DamageData CalculateDamageData(CreatureStack defender, CreatureStack attacker, ActionBase action, DamageInput input, StringBuilder log, JObject logData)
	{
		Fix64 attackFactor = Fix64.One;
		Fix64 defenceFactor = Fix64.One;
		int defenceValue = 0;

		if (attacker != null && input.type != ActionDamageType.Raw)
		{
			attackFactor = attacker.GetEffectiveAttributes().damageFactor;
		}

		Fix64 defenseDivision = Fix64.One;
		defenceValue = 0;
		if (defender != null && input.type != ActionDamageType.Raw)
		{
			var defenseAttrs = defender.GetEffectiveAttributes();
			if (input.type == ActionDamageType.Physical)
			{
				defenceValue = defenseAttrs.physicalDefense;
				defenceFactor = defenseAttrs.physicalDefenseFactor;
			}
			else if (input.type == ActionDamageType.Magical)
			{
				defenceValue = defenseAttrs.magicalDefense;
				defenceFactor = defenseAttrs.magicalDefenseFactor;
			}

			// Defense piercing removes a share of defense: 20 defense with 0.5 piercing leaves 10,
			// and the result never goes below zero.
			defenceValue = (int) Fix64.Round((Fix64)defenceValue * (Fix64.One - input.defensePiercing));
			if (defenceValue < 0)
				defenceValue = 0;

			// Multiplier floor of 0.25, so defense can remove at most 75 percent: 10 defense at
			// factor 1 gives 0.9, while 100 defense gives 0 and is raised to 0.25.
			var maxDefense = Fix64.One - (Fix64)75 / (Fix64)100;
			defenseDivision = Fix64.Max(maxDefense, Fix64.One - (Fix64)defenceValue * defenceFactor / (Fix64)100);
		}

		if (log != null)
		{
			// The log shows defense as the inverse of the multiplier, so 0.25 appears as 4.
			log.AppendFormat("Attack: {0} vs Defense: {1} ({2})", attackFactor, Fix64.One/defenseDivision, defenceValue);
			log.AppendLine();
		}
		if (logData != null)
		{
			logData["attack"] = attackFactor.ToJson();
			logData["defense"] = (Fix64.One/defenseDivision).ToJson();
			logData["defenseValue"] = defenceValue;
		}

		// Both bounds are scaled the same way, and critical chance is zeroed when the input
		// forbids criticals.
		return new DamageData
		       {
			       hasDamage = true,
			       minValue = (Fix64)input.minValue * defenseDivision * attackFactor * input.damageFactor,
			       maxValue = (Fix64)input.maxValue * defenseDivision * attackFactor * input.damageFactor,
			       criticalPercent = ((input.flags & ActionDamageFlags.CriticalNotAllowedFlag) != 0) ? 0 : input.criticalPercent,
			       flags = input.flags,
			       type = input.type
		       };
	}

	// Calculate action damage with included custom stack effects.
	public static DamageData CalculateDamageDataWithEffects(CreatureStack defender, CreatureStack attacker, int attackerCount, ActionBase action, DamageInput input)
	{
		return CalculateDamageDataWithEffects(defender, attacker, attackerCount, action, input, null, null);
	}

	/// <summary>
	/// Scales the input by attacker count unless IgnoreStackCount is set, then lets attacker
	/// effects and defender effects rewrite it; the defender must be non-null because its effects
	/// are read.
	/// </summary>
	public static DamageData CalculateDamageDataWithEffects(CreatureStack defender, CreatureStack attacker, int attackerCount, ActionBase action, DamageInput input, StringBuilder log, JObject logData)
	{
		if ((input.flags & ActionDamageFlags.IgnoreStackCount) == 0)
		{
			input.minValue *= attackerCount;
			input.maxValue *= attackerCount;
		}

		// Process damage value.
		if (input.type != ActionDamageType.Raw && attacker != null && attacker.effects != null)
		{
			for (int i = 0; i < attacker.effects.Count; i++)
			{
				attacker.effects[i].AffectDealtDamage(action, defender, ref input);
			}
		}

		if (input.type != ActionDamageType.Raw && defender.effects != null)
		{
			for (int i = 0; i < defender.effects.Count; i++)
			{
				defender.effects[i].AffectTakenDamage(attacker, action, ref input);
			}
		}

		if (log != null)
		{
			log.AppendFormat("Effected: {7} {3}-{4}, Critical: {5}%, Factor: {6}", input.minValue, input.maxValue, attackerCount, input.minValue, input.maxValue, input.criticalPercent, input.damageFactor, input.type);
			log.AppendLine();
		}
		if (logData != null)
		{
			var effected = new JObject(7);
			effected["type"] = input.type.ToString();
			effected["min"] = input.minValue;
			effected["max"] = input.maxValue;
			effected["critical"] = input.criticalPercent;
			effected["damageFactor"] = Utilities.ToJson((Fix64) input.damageFactor);
			effected["defencePiercing"] = Utilities.ToJson((Fix64) input.defensePiercing);
			var localFlags = input.flags & ~ActionDamageFlags.CriticalNotAllowedFlag;
			if (localFlags != ActionDamageFlags.None)
				effected["flags"] = localFlags.ToString();
			logData["effected"] = effected;
		}
		// An effect can change the type to None, which cancels the hit entirely.
		if (input.type == ActionDamageType.None)
		{
			return new DamageData
			       {
				       hasDamage = false
			       };
		}

		return CalculateDamageData(defender, attacker, action, input, log, logData);
	}

	/// <summary>
	/// Second hook stage on the rolled integer value: attacker effects first, then defender
	/// effects, each able to change it in place.
	/// </summary>
	public static int ProcessDamageValueEffects(int value, CreatureStack defender, CreatureStack attacker, ActionBase action, bool critical, ActionDamageType type)
	{
		if (attacker != null && attacker.effects != null)
		{
			for (int i = 0; i < attacker.effects.Count; i++)
			{
				attacker.effects[i].AffectDealtDamageValue(action, defender, critical, type, ref value);
			}
		}
		if (defender.effects != null)
		{
			for (int i = 0; i < defender.effects.Count; i++)
			{
				defender.effects[i].AffectTakenDamageValue(attacker, action, critical, type, ref value);
			}
		}
		return value;
	}

    // Calculates damage with specific attacker.
    private int CalculateDamageValueWithEffects(CreatureStack attacker, int attackerCount, ActionBase action, DamageInput input, StringBuilder sb, JObject logData, out bool critical, out ActionDamageType type, out ActionDamageFlags flags) {
		if (sb != null)
		{
			// These logs multiply by count only for display; the actual multiplication happens in
			// CalculateDamageDataWithEffects.
			sb.AppendFormat("Initial: {7} {0}-{1}x{2} = {3}-{4}, Critical: {5}%, Factor: {6}", input.minValue, input.maxValue, attackerCount, input.minValue * attackerCount, input.maxValue * attackerCount, input.criticalPercent, input.damageFactor, input.type);
			sb.AppendLine();
		}
		if (logData != null)
		{
			var initial = new JObject(10);
			initial["type"] = input.type.ToString();
			if (attackerCount != 1)
			{
				initial["minSingle"] = input.minValue;
				initial["maxSingle"] = input.maxValue;
				initial["count"] = attackerCount;
			}
			initial["min"] = input.minValue * attackerCount;
			initial["max"] = input.maxValue * attackerCount;
			initial["critical"] = input.criticalPercent;
			initial["damageFactor"] = input.damageFactor.ToJson();
			initial["defencePiercing"] = input.defensePiercing.ToJson();
			var localFlags = input.flags & ~ActionDamageFlags.CriticalNotAllowedFlag;
			if (localFlags != ActionDamageFlags.None)
				initial["flags"] = localFlags.ToString();
			logData["initial"] = initial;
		}
		var damageData = CalculateDamageDataWithEffects(this, attacker, attackerCount, action, input, sb, logData);

		// A cancelled hit returns zero with neutral outputs, which makes TakeActionDamage stop
		// early.
		if (!damageData.hasDamage)
		{
			critical = false;
			type = ActionDamageType.None;
			flags = ActionDamageFlags.None;
			return 0;
		}
		type = damageData.type;

		if (sb != null)
		{
			sb.AppendFormat("Intermediate: {0}-{1}, Critical: {2}%", damageData.hasDamage ? damageData.minValue : Fix64.Zero, damageData.hasDamage ? damageData.maxValue : Fix64.Zero, damageData.criticalPercent);
			sb.AppendLine();
		}
		if (logData != null)
		{
			if (!damageData.hasDamage)
			{
				logData["intermediate"] = new JObject(1)
				                          {
					                          { "hasDamage", false }
				                          };
			}
			else
			{
				var intermediate = new JObject(5)
				                   {
					                   { "type", input.type.ToString() },
					                   { "min", damageData.minValue.ToJson() },
					                   { "max", damageData.maxValue.ToJson() },
					                   { "critical", damageData.criticalPercent }
				                   };
				var localFlags = damageData.flags & ~ActionDamageFlags.CriticalNotAllowedFlag;
				if (localFlags != ActionDamageFlags.None)
					intermediate["flags"] = localFlags.ToString();
				logData["intermediate"] = intermediate;
			}
		}
		Fix64 criticalFactor = Fix64.One;
		critical = false;
		if (damageData.criticalPercent > 0)
		{
			// A chance of 100 or more always crits; otherwise a chance of 30 crits when the random
			// roll times 100 is below 30.
			if (damageData.criticalPercent >= 100 || damageData.criticalPercent > BattleScene.current.random.value * 100)
			{
				critical = true;
				criticalFactor = Global.CriticalFactor;
			}
		}
		flags = damageData.flags;

		Fix64 minValue = damageData.minValue;
		Fix64 maxValue = damageData.maxValue;

		// Random factor in [0..1] range.
		Fix64 factor = BattleScene.current.random.value.ToFix64();
		// Linear pick between the bounds: min 10, max 20 and factor 0.25 give 12.5; the critical
		// factor is applied before flooring, and the result is never below 1.
		Fix64 originalValue = (maxValue - minValue) * factor + minValue;

		return Mathf.Max(1, (int) Fix64.Floor(originalValue * criticalFactor));
	}

	/// <summary>
	/// Adds healing to the pool, possibly raising count, and shows it; hit points above the maximum
	/// (the code's own example is fortifications) are set aside and restored afterwards.
	/// </summary>
	public void TakeHealing(CreatureStack healer, ActionBase action, int value, CreatureStackHealing mode, AnimationSequence animationSequence)
	{
		if (healer != null)
		{
			value *= healer.count;
		}

		var attrs = GetEffectiveAttributes();
		int extraHitPointsOfExisting = Mathf.Max(0, hitPoints - attrs.maxHitPoints); // Hit pointing over max (for example by fortifications)
		int maxHitPoints = Mathf.Max(0, count - 1) * attrs.maxHitPoints + (hitPoints - extraHitPointsOfExisting); // Healthpool of creaturestack with normalized hitPoints

		int maxAdd = maxHitPoints + value;

		// HitPointsOnly caps at full health for the current count, Resurrect at full health for
		// the start count, and other modes are uncapped: max 10, count 3, hitPoints 4, heal 25
		// gives 30 and 49 respectively.
		if (mode == CreatureStackHealing.HitPointsOnly)
			maxAdd = Mathf.Min(maxAdd, count*attrs.maxHitPoints);
		else if (mode == CreatureStackHealing.Resurrect)
			maxAdd = Mathf.Min(maxAdd, startCount * attrs.maxHitPoints);

		JObject logData = null;

		if (BattleScene.current.log != null)
		{
			logData = new JObject(7)
			          {
				          { "t", "healing" },
			          };
		}

		if (logData != null)
		{
			logData["player"] = startPlayer.location.ToString();
			logData["target"] = creature.metadata.className;
			if (healer)
				logData["from"] = healer.creature.metadata.className;
			if (action)
				logData["action"] = action.className.IfWhiteSpace(action.GetType().Name);
			logData["initialValue"] = value;
			logData["value"] = maxAdd - maxHitPoints;
		}

		value = maxAdd - maxHitPoints;
		// A negative gain means the pool already exceeds the cap, so only the log is written; a
		// zero gain still proceeds.
		if (value < 0)
		{
			if (logData != null)
				BattleScene.current.log.Log(logData);

			return;
		}

		totalHealed += value;

		int previousCount = count;
		// Rounds up so a partial creature counts: pool 49 with max 10 gives count 5 and top hit
		// points 9.
		count = (maxAdd - 1) / attrs.maxHitPoints + 1;
		int previousHitPoints = hitPoints;
		hitPoints = maxAdd - (count - 1) * attrs.maxHitPoints + extraHitPointsOfExisting;
		
		if (logData != null)
		{
			if (count != previousCount)
				logData["healed"] = count - previousCount;
			BattleScene.current.log.Log(logData);
		}
		
		// A count change uses the stack-growth display; otherwise only the hit-point gain is
		// shown.
		if (count != previousCount)
		{
			BattleScene.current.ShowHealingStack (this, previousCount, count, value, animationSequence);
		}
		else
		{
			BattleScene.current.ShowHealing (this, previousHitPoints, value, animationSequence);
		}

		indication.SetCreatureInfo(this);
	}

	/// <summary>
	/// Same arithmetic as TakeHealing without changing state, returning the gain, which can be
	/// negative when the pool exceeds the cap.
	/// </summary>
	public int CalculateHealingValue(CreatureStack healer, ActionBase action, HealingInput input)
	{
		if (healer != null)
		{
			input.value *= healer.count;
		}

		var attrs = GetEffectiveAttributes();
		int extraHitPointsOfExisting = Mathf.Max(0, hitPoints - attrs.maxHitPoints); // Hit pointing over max (for example by fortifications)
		int maxHitPoints = Mathf.Max(0, count - 1) * attrs.maxHitPoints + (hitPoints - extraHitPointsOfExisting); // Healthpool of creaturestack with normalized hitPoints

		int maxAdd = maxHitPoints + input.value;

		if (input.mode == CreatureStackHealing.HitPointsOnly)
			maxAdd = Mathf.Min(maxAdd, count * attrs.maxHitPoints);
		else if (input.mode == CreatureStackHealing.Resurrect)
			maxAdd = Mathf.Min(maxAdd, startCount * attrs.maxHitPoints);
		
		return maxAdd - maxHitPoints;
	}

	public int TakeActionDamage(CreatureStack attacker,ActionBase action, ActionDamage damage, Fix64 factor, AnimationSequence animationSequence)
	{
		// Uses the attacker's count, at least 1, or exactly 1 without an attacker.
		return TakeActionDamage(attacker, attacker != null ? Mathf.Max(1, attacker.count) : 1, action, damage, factor, animationSequence);
	}

	// Damage from action with possibility to override action/attacker count (used in cases like if spell damages overall number of creatures)
	public int TakeActionDamage(CreatureStack attacker, int attackerCount, ActionBase action, ActionDamage damage, Fix64 factor, AnimationSequence animationSequence)
	{
		if (isDead)
			return 0;

		var input = damage.CreateDamageInput(factor);
		var attrs = GetEffectiveAttributes();
		int hitPoint = (count - 1) * attrs.maxHitPoints + hitPoints; // Healthpool of creaturestack

		bool isCritical;
		ActionDamageType damageType;
		var logEffect = debugDamage ? new System.Text.StringBuilder() : null;
		if (logEffect != null)
		{
			logEffect.AppendFormat("<color={3}>{0}</color> -> <color={4}>{1}</color> ({2})",
			                       attacker ? attacker.creature.metadata.className : null,
			                       creature.metadata.className,
			                       action ? action.className.IfWhiteSpace(action.GetType().Name) : "-",
			                       attacker ? attacker.player.side == 0 ? "blue" : "red" : "white",
			                       player.side == 0 ? "blue" : "red");
			logEffect.AppendLine();
		}

		JObject logData = null;
		if (BattleScene.current.log != null)
		{
			logData = new JObject(15)
			          {
				          { "t", "damage" }
			          };
		}

		if (logData != null)
		{
			logData["player"] = startPlayer.location.ToString();
			logData["target"] = creature.metadata.className;
			if (attacker)
				logData["from"] = attacker.creature.metadata.className;
			if (action)
				logData["action"] = action.className.IfWhiteSpace(action.GetType().Name);
		}

		ActionDamageFlags flags;
		int value = CalculateDamageValueWithEffects(attacker, attackerCount, action, input, logEffect, logData, out isCritical, out damageType, out flags);

		if (logEffect != null)
		{
			logEffect.AppendFormat("Value: {0}{1}", value, isCritical ? ", <color=red>Critical</color>" : string.Empty);
			logEffect.AppendLine();
		}
		if (logData != null)
		{
			logData["preprocessed"] = value;
			if (isCritical)
				logData["critical"] = true;
		}

		// Nothing landed, so the logs are flushed and no state changes.
		if (value <= 0)
		{
			if (logEffect != null)
				Debug.Log(logEffect, gameObject);
			if (logData != null)
				BattleScene.current.log.Log(logData);
			return 0;
		}


		value = ProcessDamageValueEffects(value, this, attacker, action, isCritical, damageType);
		if (logEffect != null)
		{
			logEffect.AppendFormat("<color=yellow>Final</color>: {0}", value);
			logEffect.AppendLine();
			Debug.Log(logEffect, gameObject);
		}
		if (logData != null)
		{
			logData["value"] = value;
			BattleScene.current.log.Log(logData);
		}

		if (value <= 0)
			return 0;

		// The hit can never exceed the remaining pool.
		value = Mathf.Clamp(value, 1, hitPoint);

		if (attacker != null)
		{
			int curRound = BattleScene.current.currentRound;
			// A streak continues when the last hit was this round or the previous one; hits in
			// rounds 3 and 4 give 2, and a hit in round 6 restarts it at 1.
			if (_lastRoundDamaged + 1 < curRound)
			{
				consequentDamagesTaken = 1;
				_lastRoundDamaged = curRound;
			}
			else
			{
				consequentDamagesTaken++;
				_lastRoundDamaged = curRound;
			}
		}

		bool removeCreature = true;
		// Take-damage scripts may change both the value and removeCreature in place.
		creature.RunTakeDamageScripts (animationSequence, attacker, action, (action != null) ? action.player : null, ref value, ref removeCreature);

		// Only the part that fits within the pool counts toward totalDamaged.
		int damageDealt = Mathf.Min (value, hitPoint);

		if (damageDealt > 0)
			totalDamaged += damageDealt;

        hitPoint -= value;

        BattleScene.current.ShowDamageNumber (this, value, isCritical);

		if (effects != null)
		{
			for (int i = 0; i < effects.Count; ++i)
				effects [i].OnDamageTaken (attacker, action, value, isCritical, animationSequence);
		}

        if (hitPoint > 0 && removeCreature)
		{
            // Remaining pool is regrouped into creatures: max 10 with 27 left gives count 3 and
            // top hit points 7; the minimum keeps damage from ever raising count.
            int newcount = Mathf.Min((hitPoint-1) / attrs.maxHitPoints+1, count);
            int newhitpoint = hitPoint - (newcount-1) * attrs.maxHitPoints;

            if (newcount != count)
			{
                // Display calls receive the old hitPoints and count because they run before the
                // fields are updated.
                BattleScene.current.ShowDamageAndDead(this, hitPoints, newhitpoint, count, newcount, isCritical, animationSequence);
				BattleScene.current.SendBattleStats ();
			}
			else
			{
                BattleScene.current.ShowDamage(this, hitPoints, newhitpoint, isCritical, animationSequence);
             }

            count = newcount;
            hitPoints = newhitpoint;
			indication.SetCreatureInfo (this);

			IAnimation damagedAnimation = creature.SetDamaged ();
			if (animationSequence != null)
				animationSequence.Monitor (damagedAnimation);
		}
		else
		{
			Die(animationSequence, action, (attacker != null) ? attacker : null, (action != null) ? action.player : null, flags);
		}

        BattleScene.current.OnCreatureDamage(this, action, attacker, isCritical, animationSequence);

		if (attacker != null && attacker.effects != null)
		{
			for (int i = 0; i < attacker.effects.Count; ++i)
				attacker.effects[i].OnDamageDealt(action, this, value, isCritical, animationSequence);
		}
        
        return value;
	}

	/// <summary>
	/// Applies a fixed value with no attack, defense, critical or effect hooks, clamped to between
	/// 1 and the remaining pool, and always shows it in the critical style unless a custom
	/// indicator is given.
	/// </summary>
	public void TakeRawDamage(CreatureStack attacker, ActionBase action, int value, bool runScripts, bool animateCreature, AnimationSequence animationSequence, GameObject customIndicator)
	{
		if (isDead || value <= 0)
			return;

		if (debugDamage)
		{
			Debug.Log (string.Format ("<color={3}>{0}</color> -> <color={4}>{1}</color> ({2})\n<color=yellow>Raw</color>: {5}\n",
			                          attacker ? attacker.creature.metadata.className : null,
			                          creature.metadata.className,
			                          action ? action.className.IfWhiteSpace (action.GetType ().Name) : "-",
			                          attacker ? attacker.player.side == 0 ? "blue" : "red" : "white",
			                          player.side == 0 ? "blue" : "red", value), gameObject);
		}

		JObject logData = null;

		if (BattleScene.current.log != null)
		{
			logData = new JObject(15)
			          {
				{ "t", "damageRaw" }
			};
		}

		if (logData != null)
		{
			logData["player"] = startPlayer.location.ToString();
			logData["target"] = creature.metadata.className;
			if (attacker)
				logData["from"] = attacker.creature.metadata.className;
			if (action)
				logData["action"] = action.className.IfWhiteSpace(action.GetType().Name);
			logData["value"] = value;
		}

		var attrs = GetEffectiveAttributes();
		int hitPoint = (count - 1) * attrs.maxHitPoints + hitPoints;

        int damageDealt = Mathf.Clamp(value, 1, hitPoint);

		if (attacker != null)
		{
			int curRound = BattleScene.current.currentRound;
			if (_lastRoundDamaged + 1 < curRound)
			{
				consequentDamagesTaken = 1;
				_lastRoundDamaged = curRound;
			}
			else
			{
				consequentDamagesTaken++;
				_lastRoundDamaged = curRound;
			}
		}

		bool removeCreature = true;
		if (runScripts)
		{
			// Scripts run only on request and then adjust the clamped value, not the raw input.
			creature.RunTakeDamageScripts (animationSequence, attacker, action, (action != null) ? action.player : null, ref damageDealt, ref removeCreature);
		}
		
        hitPoint -= damageDealt;

		if (customIndicator)
			BattleScene.ShowDamageNumber (this, damageDealt, customIndicator);
		else
        	BattleScene.current.ShowDamageNumber (this, damageDealt, true);

		if (hitPoint > 0 && removeCreature)
		{
            int newcount = Mathf.Min((hitPoint-1) / attrs.maxHitPoints+1, count);
            int newhitpoint = hitPoint - (newcount - 1) * attrs.maxHitPoints;

			if (newcount != count)
			{
				if (logData != null)
					logData["killed"] = count - newcount;

				BattleScene.current.ShowDamageAndDead(this, hitPoints, newhitpoint, count, newcount, true, animationSequence);
				BattleScene.current.SendBattleStats ();
			}
			else
            {
                BattleScene.current.ShowDamage(this, hitPoints, newhitpoint, true, animationSequence);
			}

            count = newcount;
            hitPoints = newhitpoint;
            indication.SetCreatureInfo(this);

			// The damaged animation is optional here, unlike TakeActionDamage, which always plays
			// it on survival.
			if (animateCreature)
			{
                IAnimation damagedAnimation = creature.SetDamaged ();
				if (animationSequence != null)
					animationSequence.Monitor (damagedAnimation);
			}
		}
		else
		{
			if (logData != null)
			{
				logData["killed"] = count;
				logData["dead"] = true;
			}
			Die(animationSequence, action, (attacker != null) ? attacker : null, (action != null) ? action.player : null, ActionDamageFlags.None);
		}

        BattleScene.current.OnCreatureDamage(this, action, attacker, false, animationSequence);

		// Attacker effects are notified before the stack's own effects, and both only after the
		// survival or death handling.
		if (attacker != null && attacker.effects != null)
		{
			for (int i = 0; i < attacker.effects.Count; ++i)
				attacker.effects[i].OnDamageDealt(action, this, damageDealt, false, animationSequence);
		}
		if (effects != null)
		{
			for (int i = 0; i < effects.Count; ++i)
				effects[i].OnDamageTaken (attacker, action, damageDealt, false, animationSequence);
		}
	}

	/// <summary>
	/// Zeroes the stack, removes it from the owner's alive army, gathers death handlers from
	/// effects, moves it to the tile's dead list and plays the death animation before the final
	/// death step.
	/// </summary>
	public void Die(AnimationSequence animationSequence, ActionBase killerAction, CreatureStack killer, BattlePlayerBase killerPlayer, ActionDamageFlags flags)
	{
		BattleScene scene = BattleScene.current;

		if (scene.ui._externalCoroutine != null)
			scene.ui.StopHelpLogic ();

		count = 0;
		hitPoints = 0;
		isDead = true;

		// Counts as a magic death when the killing action is a Spell or the damage carries the
		// player-spell flag.
		diedOfMagic = ((killerAction && killerAction is Spell) || ((flags & ActionDamageFlags.DamageFromPlayerSpell) != 0));
		
		player.aliveArmy.Remove (this);

		bool preventAfterDeath = false;
		List<AfterDeathHandler> afterDeathHandlers = null;
		if (effects != null)
		{
			for (int i = 0; i < effects.Count; ++i)
			{
				bool localPrevent;
				AfterDeathHandler localandler;
				effects [i].OnDeath (killer, killerAction, animationSequence, out localPrevent, out localandler);
				// Once any effect prevents after-death handling, handlers from later effects are
				// no longer collected.
				preventAfterDeath |= localPrevent;
				if (!preventAfterDeath && localandler != null)
				{
					if (afterDeathHandlers == null)
						afterDeathHandlers = new List<AfterDeathHandler> ();
					afterDeathHandlers.Add (localandler);
				}
			}
		}

		scene.SetCreatureDead(this);

		indication.creatureCountOpacity.opacity = 0.0f;
		indication.bossOpacity.opacity = 0.0f;
		indication.healthBar.opacity.opacity = 0.0f;

		tile.AddDeadCreature (this);
        tile.creature = null;

        IAnimation deadAnimation = creature.SetDead (true);
		// With an animation sequence, DoDeath waits for the death animation to finish; otherwise
		// it runs immediately.
		if (deadAnimation != null && animationSequence != null) {
			animationSequence.Monitor (deadAnimation);
			animationSequence.Finished (deadAnimation, (animSeg, anim) => DoDeath (animationSequence, killer, killerPlayer, killerAction, preventAfterDeath, afterDeathHandlers));
		} else
			DoDeath (animationSequence, killer, killerPlayer, killerAction, preventAfterDeath, afterDeathHandlers);
		
		// Notifies effects on living stacks right away, which can be before a deferred DoDeath
		// runs.
		List<CreatureStack> creatures = scene.aliveCreatures;
		for (int i = 0; i < creatures.Count; ++i)
		{
			var otherEffects = creatures[i].effects;
			if (otherEffects != null)
			{
				for (int j = 0; j < otherEffects.Count; ++j)
				{
					otherEffects[j].OnGlobalDeath(this, killer, killerAction, animationSequence);
				}
			}
		}
		scene.SendBattleStats ();
	}

	/// <summary>
	/// Final death step: death scripts can also prevent it; otherwise the collected handlers run in
	/// order, followed by each scene script's after-death hook.
	/// </summary>
	void DoDeath(AnimationSequence animationSequence, CreatureStack killer, BattlePlayerBase killerPlayer, ActionBase killerAction, bool preventAfterDeath, List<AfterDeathHandler> afterDeathHandlers)
	{
		BattleScene scene = BattleScene.current;
		bool prevent;
		creature.RunDeathScripts (animationSequence, killer, killerPlayer, out prevent);
		preventAfterDeath |= prevent;

		if (preventAfterDeath)
			return;

		if (afterDeathHandlers != null)
		{
			for (int i = 0; i < afterDeathHandlers.Count; ++i)
			{
				afterDeathHandlers [i] (this);
			}
		}

		for (int i = 0; i < scene.scripts.Length; ++i)
		{
			scene.scripts[i].OnCreatureAfterDeath(this, killer, killerAction, animationSequence);
		}
	}

	/// <summary>
	/// Brings a dead stack back on its own tile with newCount creatures at full top health; returns
	/// false and changes nothing when the stack is alive, has no tile, the tile is taken or the
	/// count is not positive.
	/// </summary>
	public bool Resurrect(int newCount)
	{
		var tile = this.tile;
		if (!isDead || !tile || !tile.IsFreeFor(this) || newCount <= 0)
			return false;

		var scene = BattleScene.current;
		
		isDead = false;
		diedOfMagic = false;
		tile.RemoveDeadCreature(this);
		scene.field.AssignStackToTile(this, tile);

		player.aliveArmy.Add(this);
		scene.SetCreatureAlive(this);
		
		count = newCount;
		hitPoints = GetEffectiveAttributes().maxHitPoints;
		creature.LookDefault();
		creature.SetIdle();
		
		indication.SetCreatureInfo(this);
		creature.SetAlive();

		NewTurn();

		return true;
	}

	public void NewTurn()
	{}

	/// <summary>
	/// Restores the retaliation allowance for the new turn.
	/// </summary>
	public void InitializeTurn()
	{
		_retaliated = 0;
		creature.InitializeTurn();
	}

	public void StartTurn()
	{
	}

	/// <summary>
	/// Returns the default action usable to strike back at the target, or null when the target is
	/// missing or dead, is on the same side without berserk, this stack is dead or skipping its
	/// turn, this action forbids it, or the allowance is used up without alwaysRetaliate.
	/// </summary>
	public ActionBase CheckRetaliate(CreatureStack retaliationTarget, bool checkProximity, bool checkConsumed)
	{
		if (retaliationTarget == null
		    || ((retaliationTarget.player == player)
                && !retaliationTarget.GetEffectiveAttributes().custom.Bool("berserk"))
		    || retaliationTarget.isDead
		    || isDead
		    || (checkConsumed && _retaliated > 0
                && !GetEffectiveAttributes().custom.Bool("alwaysRetaliate")))
			return null;

		if (GetEffectiveAttributes().custom.Bool("skipTurn"))
			return null;

		// Checking the field first avoids creating the dictionary just to test a key; the getter
		// still drops data from earlier actions.
		if (_perActionData != null && perActionData.ContainsKey (DontRetaliateKey))
			return null;
		
		if (checkProximity)
		{
			// Adjacency holds only when the tile index difference equals one of the first six
			// entries of Utilities.Directions.
			IntVector2 d = tile.index - retaliationTarget.tile.index;

			bool proximityCheck = false;
			for (int i = 0; i < 6; i++)
			{
				if (d == Utilities.Directions[i])
				{
					proximityCheck = true;
					break;
				}
			}

			if (!proximityCheck)
				return null;
		}
		var defaultAction = creature.GetDefaultAction();
		if (defaultAction == null)
			return null;

		// State is refreshed before asking whether the action can retaliate.
		defaultAction.UpdateState();
		if (!defaultAction.CanRetaliate())
			return null;

		return defaultAction;
	}

	/// <summary>
	/// Like CheckRetaliate with adjacency always checked, but also requires the action to be
	/// available and able to target the tile, and uses up one retaliation on success.
	/// </summary>
	public ActionBase Retaliate(CreatureStack retaliationTarget, bool checkConsumed)
	{
		if (GetEffectiveAttributes().custom.Bool("skipTurn"))
			return null;

		var defaultAction = CheckRetaliate(retaliationTarget, true, checkConsumed);
		if (defaultAction == null)
			return null;

		if (!defaultAction.IsAvailable() || !defaultAction.CanTarget(retaliationTarget.tile, true))
			return null;

		_retaliated++;
		return defaultAction;
	}

	/// <summary>
	/// Restores the configured count or boss marker and health bar for a living stack, hiding the
	/// turn order and showing the effect icon.
	/// </summary>
	public void ShowIndication()
	{
		if (isDead)
			return;

		switch (indicationType)
		{
			case CreatureStackIndicationType.Count:
				indication.creatureCountOpacity.opacity = 1.0f;
				break;
			case CreatureStackIndicationType.Boss:
				indication.bossOpacity.opacity = 1.0f;
				break;
		}
	   
		if (showHealthBar)
		{
			indication.healthBar.opacity.opacity = 1.0f;
		}

		indication.order.opacity = 0.0f;
		indication.effect.opacity = 1.0f;
	}

	public void HideIndication()
	{
		indication.creatureCountOpacity.opacity = 0.0f;
        indication.bossOpacity.opacity = 0.0f;
		indication.healthBar.opacity.opacity = 0.0f;
		indication.order.opacity = 0.0f;
		indication.effect.opacity = 0.0f;
	}

	/// <summary>
	/// Shows the health bar even when showHealthBar is off; HideBar hides it again only in that
	/// case or for dead stacks.
	/// </summary>
	public void ShowBar()
	{
		if (isDead)
			return;
		indication.healthBar.opacity.opacity = 1.0f;
		indication.order.opacity = 1.0f;
		indication.damageIndicator.Show (true);
	}

	public void HideBar()
	{
		indication.order.opacity = 0.0f;
		indication.damageIndicator.Show (false);
		if (isDead || !showHealthBar)
			indication.healthBar.opacity.opacity = 0.0f;
	}
    
	public void SetDamageIndicator(ActionBase action)
	{

	}

	public void SetOrder(string value)
	{
		if (isDead)
			return;
		indication.order.text = value;
	}

	public void SetHelpEnabled(bool enabled)
	{
		if (isDead)
			return;

		if (enabled) {
			var scene = BattleScene.current;
			// Scales the help visual by the world-to-UI camera size ratio, so world size 10 over
			// UI size 5 doubles it.
			indication.helpVisual.transform.localScale = Mathf.Approximately(scene.uiCamera.orthographicSize, scene.worldCamera.orthographicSize) ? new Vector3(1, 1, 1) : new Vector3(scene.worldCamera.orthographicSize / scene.uiCamera.orthographicSize, scene.worldCamera.orthographicSize / scene.uiCamera.orthographicSize, 1);
		}

		indication.helpVisual.opacity = enabled ? 1.0f : 0.0f;
		indication.helpButton.IsEnabled = enabled;
	}

	public bool CheckHelpClicked()
	{
		return indication.helpButton.fireAction;
	}

	/// <summary>
	/// Creates the list on first use and binds the effect to this stack; it neither marks
	/// attributes dirty nor refreshes the indication.
	/// </summary>
	public void AddEffectToList(CreatureStackEffect effect)
	{
		if (effects == null)
			effects = new List<CreatureStackEffect> (3);

		effect.target = this;
		effects.Add(effect);
	}

	/// <summary>
	/// First effect whose id matches, or null for an empty name or no effects.
	/// </summary>
	public CreatureStackEffect FindEffect(string name)
	{
		if (String.IsNullOrEmpty(name) || effects == null || effects.Count <= 0)
			return null;

		for (int i = 0; i < effects.Count; ++i)
		{
			if (effects[i].id == name) return effects[i];
		}

		return null;
	}

	public void NextCreatureTurn(CreatureStack stack)
	{
		creature.RunNextCreatureTurnScripts (stack);
	}

	/// <summary>
	/// Clears the per-turn flags and action points, leaving speed points and the retaliation count
	/// unchanged.
	/// </summary>
	public void ResetTurn() {
		skipTurn = false;
		isWaiting = false;
		hasFinishedTurn = false;
		actionPointsSpent = 0;
	}

	#region IBattleSceneActor implimentation

	string IBattleSceneActor.name {
		get { return creature.metadata.className; }
	}

	int IBattleSceneActor.initiative
	{
		get { return GetEffectiveAttributes().initiative; }
	}

	int IBattleSceneActor.speedOrder
	{
		// Reads the cache directly without a rebuild, so it can lag behind effect changes until
		// GetEffectiveAttributes runs.
		get { return _attributes.speed; }
	}

	int IBattleSceneActor.randomOrder
	{
		get { return randomSort; }
	}

	int IBattleSceneActor.powerOrder
	{
		// Same as power but yields zero when the creature or its metadata is missing.
		get { return count * ((creature && creature.metadata) ? creature.metadata.leadership : 0); }
	}

	BattleSceneActorType IBattleSceneActor.type {
		get { return BattleSceneActorType.Creature; }
	}

	bool IBattleSceneActor.expired {
		get { return isDead; }
	}

	bool IBattleSceneActor.isWaitingOrder {
		get { return isWaiting; }
	}

	void IBattleSceneActor.StartTurn()
	{
	}

	void IBattleSceneActor.FinishTurn()
	{
		// After this, GetActionPoints returns zero until ResetTurn clears the flag.
		hasFinishedTurn = true;
	}

	#endregion
}
