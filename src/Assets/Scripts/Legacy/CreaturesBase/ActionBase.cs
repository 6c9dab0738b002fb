/*
 * Abstract base for creature actions as Unity components. It holds the owning stack and an
 * optional explicit player, and exposes the battle scene singleton. It defines the contract
 * subclasses fill in: targeting through MarkTarget and FilterTarget, execution as the Logic
 * coroutine, charges, cooldown, damage estimates and retaliation rules. CheckTarget and CanTarget
 * combine marking with filtering. EnumerateCreatureTargets uses GetTargetType, GetDistanceToAct
 * and the owner's action points to list the creatures reachable this turn.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using FixMath.NET;
using RalteNex;
using UnityEngine;
using UnityEngine.Serialization;

public abstract class ActionBase : MonoBehaviour
{
    /// <summary>
    /// FormerlySerializedAs keeps data saved under the old field name; the virtual className
    /// property reads this value and subclasses can override it.
    /// </summary>
    [SerializeField]
    [FormerlySerializedAs("className")]
    private string _className;
    public PPSpriteBundle iconSpriteBundle;
    [PPSpriteProperty("@iconSpriteBundle")]
	public string iconSprite;

    public CreatureStack owner { get; private set; }
    protected BattleScene battleScene { get { return SingletonBehaviour<BattleScene>.current; } }
	private BattlePlayerBase _player;

	/// <summary>
	/// A player set through SetPlayer takes precedence; otherwise the owner's player is used, or
	/// null when there is neither.
	/// </summary>
	public BattlePlayerBase player
	{
		get
		{
			return _player ? _player : (owner ? owner.player : null);
		}
	}
	public virtual string className
	{
		get
		{
			return _className;
		}
	}
	public bool isLocked;

	public virtual bool isTouchAttack
	{
		get
		{
			return false;
		}
	}

	public virtual void UpdateState()
	{
	}

	public virtual void Initialize()
	{
	}

	public virtual void SetOwner(CreatureStack owner)
	{
		this.owner = owner;
	}

	public virtual void SetPlayer(BattlePlayerBase player)
	{
		_player = player;
	}

	public virtual bool HasAvailabilityDescription()
	{
		return false;
	}

	public virtual string GetAvailabilityDescription()
	{
		return null;
	}

	/// <summary>
	/// MarkTarget decides the mark, and only Action or ActionHalf marks go through FilterTarget:
	/// any filter reason other than None turns them into None. All other marks are returned
	/// unchanged.
	/// </summary>
	public ActionTargetCheckInfo CheckTarget(FieldTile target, bool retaliation = false)
	{
		var check = MarkTarget(target, retaliation);
		if (check == ActionTargetCheckInfo.Action || check == ActionTargetCheckInfo.ActionHalf)
		{
			return FilterTarget(target) == ActionFilterTargetReason.None ? check : ActionTargetCheckInfo.None;
		}
		return check;
	}
	public virtual ActionFilterTargetReason FilterTarget(FieldTile target)
	{
		return ActionFilterTargetReason.None;
	}

	public virtual bool ModifyTileAccent(FieldTile tile, ActionTargetCheckInfo check, ref FieldTileAccent accent)
	{
		return false;
	}

	public virtual bool ProcessTouch(FieldTile tile)
	{
		return false;
	}

	public virtual ActionBase GetEffectiveAction()
	{
		return this;
	}

	public virtual ActionDamage GetDamageDisplayInfo()
	{
		return new ActionDamage();
	}

	/// <summary>
	/// Default input built from an empty ActionDamage with a factor of one.
	/// </summary>
	public virtual DamageInput GetDamageInput(FieldTile target)
	{
		return new ActionDamage().CreateDamageInput(Fix64.One);
	}

	public virtual HealingInput GetHealingValue(FieldTile target)
	{
		return new HealingInput
		{
			value = 0,
			mode = CreatureStackHealing.HitPointsOnly,
		};
	}

	/// <summary>
	/// Lists creatures only for the Ally, Enemy and AnyCreature target types. Without an owner,
	/// every matching creature is listed at distance 0. With an owner, a creature is kept when
	/// GetDistanceToAct gives 0, or a positive distance below the owner's action points: with 3
	/// points, distances 0, 1 and 2 qualify, while 3 and -1 do not.
	/// </summary>
	public virtual IEnumerable<ActionTarget> EnumerateCreatureTargets()
	{
		var aType = GetTargetType();
		if (aType != ActionTargetType.Ally && aType != ActionTargetType.Enemy && aType != ActionTargetType.AnyCreature)
		{
			yield break;
		}
		var scene = SingletonBehaviour<BattleScene>.current;
		foreach (var c in scene.aliveCreatures)
		{
			// && binds tighter than ||, so each target type is paired with its own side test.
			if (aType == ActionTargetType.Ally && scene.IsAlly(owner, player, c) || aType == ActionTargetType.Enemy && scene.IsEnemy(owner, player, c) || aType == ActionTargetType.AnyCreature)
			{
				if (owner == null)
				{
					yield return new ActionTarget
					{
						stack = c,
						distanceToAct = 0,
					};
				}
				else
				{
					var ap = owner.GetActionPoints();
					FieldTile atkFrom;
					var ad = GetDistanceToAct(c.tile, out atkFrom);
					if (ad >= 0 && (ad == 0 || ad < ap))
					{
						yield return new ActionTarget
						{
							stack = c,
							distanceToAct = ad,
							positionToAct = atkFrom,
						};
					}
				}
			}
		}
	}

	/// <summary>
	/// True only for an Action or ActionHalf mark that survived filtering.
	/// </summary>
	public bool CanTarget(FieldTile target, bool retaliation = false)
	{
		var result = CheckTarget(target, retaliation);
		return result == ActionTargetCheckInfo.Action || result == ActionTargetCheckInfo.ActionHalf;
	}

	public abstract IEnumerator Logic(FieldTile target);

	public abstract ActionTargetType GetTargetType();
	public abstract bool IsAvailable();

	public abstract ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation = false);

	public abstract int GetChargesLeft();
	public abstract float GetCooldown();
	public abstract bool Consume();
	
	public virtual void StartWaitingState(WaitingForPlayerActionState state)
	{
	}

	public virtual void FinishWaitingState(WaitingForPlayerActionState state)
	{
	}

	public abstract bool CanRetaliate();
	public abstract bool CanProvokeRetaliation(CreatureStack retaliator);

	public abstract Fix64 GetAverageDamage(CreatureStack enemy);
	public abstract int GetDistanceToAct(FieldTile tile, out FieldTile from);
}
