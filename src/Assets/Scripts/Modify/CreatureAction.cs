/*
 * Tracks whether a creature's action can be used in battle. It combines a lock flag, a limited
 * number of charges, an initial cooldown, a per-use cooldown and a "silence" attribute on the
 * owner, which blocks every action except the creature's default one. Initialize starts the
 * initial cooldown, NewTurn counts it down each turn, and Consume spends a charge and restarts the
 * regular cooldown; the availability and cooldown queries all read this shared state.
 * GetDescription builds the action's text from a localized message and passes it through every
 * CreatureActionDescription component on the same object.
 */
using UnityEngine;
using System.Collections.Generic;
using FixMath.NET;
using LitJson;
using RalteNex;

public abstract class CreatureAction : AnimatedActionBase
{
	/// <summary>
	/// True while the countdown is the initial cooldown rather than the post-use one; Initialize
	/// sets it, and NewTurn clears it once the countdown reaches zero.
	/// </summary>
	private bool _initialCooldown = true;
	/// <summary>
	/// Set only while WillBeAvailableOnCreatureTurn runs, so that IsAvailableInternal accepts one
	/// remaining cooldown turn.
	/// </summary>
	private bool _calcSpecialCooldown;

	public int charges;		//	number of charges the action has (-1 is infinite)
	public int cooldown;	//	how many turns cooldown is
	public int initialCooldown; //  how many turns of initial cooldown is

	public bool consumeTurn = true;

	public override bool IsAvailable()
	{
		if (!IsAvailableInternal())
			return false;

		// With no owner only the internal checks apply; a silenced owner can still use its default
		// action.
		return !owner
			|| this == owner.creature.defaultAction
			|| !owner.GetEffectiveAttributes().custom.Bool("silence");
	}

	public bool WillBeAvailableOnCreatureTurn()
	{
		if (!owner || owner.isWaiting)
		{
			return IsAvailable();
		}
		// Example: cooldown 3 with cooldownTurnsLeft 1 fails IsAvailable but passes here; the
		// finally clears the flag even if the check throws.
		try
		{
			_calcSpecialCooldown = true;
			return IsAvailable();
		}
		finally
		{
			_calcSpecialCooldown = false;
		}
	}

	public override bool HasAvailabilityDescription()
	{
		return owner && this != owner.creature.defaultAction && owner.GetEffectiveAttributes().custom.Bool("silence") && IsAvailableInternal()
			|| owner && this != owner.creature.defaultAction && !IsAvailableInternal() && charges > 0 && !(chargesUsed < charges);
	}
	
	public override string GetAvailabilityDescription()
	{
		if (owner && this != owner.creature.defaultAction && owner.GetEffectiveAttributes().custom.Bool("silence"))
		{
			return Localization.GetMessage("Actions.SilenceNotAvailable");
		}
		if (owner && this != owner.creature.defaultAction && charges > 0 && chargesUsed >= charges)
		{
			return Localization.GetMessage("Actions.NoChargesSpecialAction");
		}
		return base.GetAvailabilityDescription();
	}

	public override void Initialize()
	{
		base.Initialize();

		cooldownTurnsLeft = initialCooldown;
		_initialCooldown = initialCooldown > 0;

		shouldNotify = false;
	}

	public virtual void NewTurn()
	{
		// Silence freezes the countdown of every non-default action; cooldownDelta is the share of
		// the bar one turn removes, e.g. initialCooldown 4 gives 0.25.
		if(!owner || this == owner.creature.defaultAction || !owner.GetEffectiveAttributes().custom.Bool("silence"))
		{
			if(cooldownTurnsLeft > 0)
			{
				cooldownTurnsLeft--;
				shouldNotify = true;

				if(_initialCooldown && initialCooldown > 0)
				{
					cooldownDelta = 1.0f/initialCooldown;
				}
				else if(!_initialCooldown && cooldown > 0)
				{
					cooldownDelta = 1.0f/cooldown;
				}
				else
				{
					cooldownDelta = 0;
				}
			}
		}

		// Runs even under silence, so the initial phase ends whenever the countdown is already
		// zero.
		if(cooldownTurnsLeft == 0)
		{
			_initialCooldown = false;
		}
	}

	public override int GetChargesLeft()
	{
		// Any charges value of zero or below reports -1 here; e.g. charges 3 with 5 used reports
		// 0.
		return charges <= 0 ? -1 : Mathf.Max(0, charges - chargesUsed);
	}

	public override float GetCooldown()
	{
		if((_initialCooldown && initialCooldown == 0) || (!_initialCooldown && cooldown == 0) || cooldownTurnsLeft == 0)
		{
			return 0.0f;
		}

		// Fraction of the cooldown still left, e.g. cooldown 4 with 3 turns left gives 0.75;
		// during the initial phase it divides by initialCooldown instead.
		return Mathf.Clamp01((float)cooldownTurnsLeft/(_initialCooldown ? initialCooldown : cooldown));
    }

	public override bool Consume()
	{
		++chargesUsed;

		// The cooldown restarts only while charges remain, so spending the last of 2 charges
		// leaves the countdown untouched; the return value says whether the use ends the turn.
		if(GetChargesLeft() != 0 && cooldown > 0)
		{
			cooldownTurnsLeft = cooldown;
		}

		return CheckConsumeTurn();
	}
	
	protected virtual bool CheckConsumeTurn()
	{
		return consumeTurn;
	}

	public override Fix64 GetAverageDamage(CreatureStack enemy)
	{
		return Fix64.Zero;
	}

	private bool IsAvailableInternal()
	{
		if(isLocked)
		{
			return false;
		}

		if(charges > 0 && chargesUsed >= charges)
		{
			return false;
		}

		// A flag value of 1 lets an action with one turn left count as available, and makes the
		// initial cooldown matter only when it is longer than one turn.
		var calculatedCooldown = _calcSpecialCooldown ? 1 : 0;
		if((_initialCooldown && initialCooldown > calculatedCooldown) || (!_initialCooldown && cooldown > 0))
		{
			if(cooldownTurnsLeft > calculatedCooldown)
			{
				return false;
			}
		}

		return true;
	}

	private List<CreatureActionDescription> _descriptions;
	private bool _readDescription;

	public string GetDescription(CreatureMetadata creature, CreatureStack stack)
	{
		// Description components are collected on the first call and reused on later calls.
		if(!_readDescription || _descriptions == null)
		{
			_readDescription = true;
			_descriptions = new List<CreatureActionDescription>(GetComponents<CreatureActionDescription>());
		}
		
		string description = Localization.GetMessage("Actions." + className + ".Text");

		if(charges > 0)
		{
			description += ". " + Localization.GetMessage("Actions.ChargesValue");
		}

		// Missing arguments fall back to the owner stack and then to that stack's creature
		// metadata.
		if(!stack)
		{
			stack = owner;
		}

		if(!creature && stack)
		{
			creature = stack.creature.metadata;
		}

		// Each processor receives the previous one's output, so the order GetComponents returns
		// them in decides which replacement runs first.
		for(int i = 0; i < _descriptions.Count; ++i)
		{
			description = _descriptions[i].ProcessDescription(description, creature, stack);
		}

		return description;
	}

	public int cooldownTurnsLeft
	{
		get;
		set;
	}

	public bool shouldNotify
	{
		get;
		set;
	}

	public int chargesUsed
	{
		get;
		set;
	}

	public float cooldownDelta
	{
		get;
		private set;
	}
}
