/*
 * Places a copy of a trap prefab on the target tile and fades it in, keeping only one live trap
 * per action instance. StartAction repeats the base start steps: it sets facing, resolves the
 * animation, acquires a sequence and notifies owner effects. It also hides the projectile from
 * players who are not allies of the user. Apply scales the copy's damage by the owner's stack
 * count. It destroys the trap this action placed before, and then runs the AnimateOpacity
 * coroutine.
 */
using UnityEngine;
using System.Collections;
using RalteNex;


public class ActionTargetedSpawnTrap : ActionTargetedSpawnBase
{
	public Trap trapPrototype;
	public ClipProjectile projectile;
	
	ActionDamage _damage;
	
	PPOpacityController _opacityController;
	
	Trap _oldTrap;
	
	protected override void StartAction(FieldTile target)
	{
		if (projectile)
		{
			// Opacity is first forced to 0 and raised to 1 only for allies of the user player, so
			// others never see the projectile.
			projectile.gameObject.GetComponent<PPOpacityController>().opacity = 0f;
			if (BattleScene.current.IsAlly(owner, player, null, BattleScene.current.userPlayer))
				projectile.gameObject.GetComponent<PPOpacityController>().opacity = 1f;
		}

		targetTile = target;
		if (owner != null && !owner.isDead)
		{
			// Look gets true when the target lies at a smaller x than the owner; a gap within
			// Epsilon keeps the current facing.
			float diff = owner.tile.transform.position.x - target.transform.position.x;
			if (Mathf.Abs(diff) > Mathf.Epsilon)
				owner.creature.Look(diff > 0f);
		}
		startActionAnimation = ResolveAnimation();
		this.animationSequence = AnimationSequence.Acquire();
		
		// process ActionEffects that listen to action animation events
		if (owner != null && owner.effects != null)
		{
			for (int i = 0; i < owner.effects.Count; i++)
				owner.effects[i].OnActionAnimationStart(this, this.animationSequence);
		}
	}
	
	public override bool IsAvailable()
	{
		return base.IsAvailable() && !IsBlocked();
	}
	
	public override string GetAvailabilityDescription()
	{
		// The localized fallback text is used only when the base description is null.
		return base.GetAvailabilityDescription() ?? RalteNex.Localization.GetMessage("Actions.RangedNotAvailable");
	}
	
	public override bool HasAvailabilityDescription()
	{
		// Returns true whenever the cooldown is zero, whatever the base says.
		return cooldownTurnsLeft == 0 || base.HasAvailabilityDescription();
	}
	
	bool IsBlocked()
	{
		return false;
	}
	
	protected override void Apply(FieldTile target)
	{
		Trap trap = Object.Instantiate(trapPrototype);
		
		trap.player = this.player;
		// Damage scales with the owner's count: a 3–5 trap with count 4 becomes 12–20. The owner
		// must be non-null here.
		trap.damage.minValue *= owner.count;
		trap.damage.maxValue *= owner.count;
		// If placement fails, the new copy is destroyed and the old trap stays in place.
		if (!BattleScene.current.PlaceObject(trap, target))
		{
			Destroy(trap.gameObject);
			return;
		}
		
		if (_oldTrap)
		{
			// The old trap is detached from its tile before it is destroyed.
			_oldTrap.tile.DetachPlaceable(_oldTrap);
			Destroy(_oldTrap.gameObject);
		}
		_oldTrap = trap;
		
		trap.gameObject.SetActive(true);
		StartCoroutine(AnimateOpacity(trap));
		
		_opacityController = trap.GetComponent<PPOpacityController>();
	}
	
	protected override void OnSuccess(FieldTile target)
	{
	}
	
	protected override int GetCount(FieldTile target)
	{
		return 1;
	}
	
	protected override Creature GetCreature(FieldTile target)
	{
		return null;
	}
	
	protected IEnumerator AnimateOpacity(Trap trap)
	{
        trap.gameObject.GetComponent<PPOpacityController>().opacity = 0f;
		// Waits at least one frame, then waits until the texture manager stops loading.
		do
			yield return null;
		while (GlobalSingleton<PPTextureManager>.current.isLoading);
		
		// At 2 opacity per second, a fade from 0 to 1 takes about half a second.
		const float step = 2f;
		// For non-allies the loop is skipped, so the trap stays at opacity 0.
		if (BattleScene.current.IsAlly(owner, player, null, BattleScene.current.userPlayer))
			while (trap.gameObject.GetComponent<PPOpacityController>().opacity < 1f)
			{
				yield return null;
				trap.gameObject.GetComponent<PPOpacityController>().opacity += step * Time.deltaTime;
			}
		
		_opacityController = null;
	}
}
