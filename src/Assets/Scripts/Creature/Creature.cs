/*
 * Base for a battle creature's visuals and per-turn hooks: it holds configured actions, animation
 * names, sounds and child CreatureScripts, and leaves clip playback, orientation and opacity to
 * subclasses. Initialize binds the owning CreatureStack and must run before the turn, damage and
 * death script methods, since they read _scripts. Timed animations go through SetAction, which
 * retains the animation and stores a callback that Update fires once isFinished is seen, usually
 * SetIdle. SetIdle plays the looping idle clip and arms a randomized timer that Update counts down
 * to play rareAnimation.
 */
using RalteNex;
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections;
using System.Collections.Generic;

public abstract class Creature : MonoBehaviour
{
	public bool isShooter;
	public CreatureAttributes attributes;

	public ActionBase GetDefaultAction()
	{
		return defaultAction;
	}

	public void LookDefault()
	{
		Look(stack.player.lookLeft);
	}

	public CreatureAction defaultAction;
	public CreatureAction[] specialActions;
	/// <summary>
	/// Lazy: each action refreshes its state with UpdateState just before IsAvailable is checked,
	/// so results reflect the moment the sequence is enumerated.
	/// </summary>
	public IEnumerable<ActionBase> EnumerateAvailableActions()
	{
		if(defaultAction != null)
		{
			defaultAction.UpdateState();
			if(defaultAction.IsAvailable())
				yield return defaultAction;
		}

		foreach(var specialAction in specialActions)
		{
			if(specialAction == null)
				continue;
			specialAction.UpdateState();
			if(specialAction.IsAvailable())
				yield return specialAction;
		}
	}

	public abstract IPPOpaque opaque { get; }
	public PPOpacityController opacityController;

	public MoveType moveType = MoveType.Walk;

	[CreatureAnimation]
	public string idleAnimation;
	[CreatureAnimation]
	public string moveAnimation;
	[CreatureAnimation]
	public string moveStartAnimation;
	[CreatureAnimation]
	public string moveEndAnimation;
	public string moveStartEvent;
	public float moveFps;
	
	[CreatureAnimation]
	public string damagedAnimation;
	[CreatureAnimation]
	public string deathAnimation;

	[PPSoundAlias]
	public string deathSound;
	[PPSoundAlias]
	public string moveStartSound;
	[PPSoundAlias]
	public string moveEndSound;
	
	[CreatureAnimation]
	public string rareAnimation;
	public float rareInterval;
	public float rareDelta;
	[FormerlySerializedAs("activerareevent")]
	[FormerlySerializedAs("ActiveRareEvent")]
	public string activeRareEvent;

	public bool fixedOrientation;
	public bool hideWaitAndDefend;

	public CreatureCustomAnimation[] customAnimations;
	public CreatureSpriteAnimationProperties[] spriteAnimationProperties;
	public PPSpriteBundle[] preloadSpriteBundles;
	public string[] preloadSounds;

	public abstract void Play(string action);
	public abstract void SetFps(float fps);
	public abstract void SetOpacityController(PPOpacityController controller);
	public abstract void SetMaterial(Material material);
	public abstract IAnimation GetAnimation();
	public abstract void SetFinishedEvent();

	public abstract float opacityPhantom { get; }

	public CreatureStack stack { get; set; }

	protected abstract void OnAwake();
	protected abstract void OnStart();

	public float visualHeight = 100;
	public float moveSpeed = 150;

	private bool _initialized = false;

	/// <summary>
	/// Repeat calls return at once. Scripts are configured before the actions get their owner, and
	/// OnInitialize runs only after every action is initialized. A special action that is the same
	/// object as defaultAction is skipped so it is not initialized twice.
	/// </summary>
	public void Initialize(CreatureStack stack)
	{
		if(_initialized) return;
		_initialized = true;
		this.stack = stack;
		_scripts = GetComponentsInChildren<CreatureScript>();
		foreach(var script in _scripts)
			script.Configure(stack);
		
		if(defaultAction != null)
		{
			defaultAction.SetOwner(stack);
			defaultAction.Initialize();
		}

		if(specialActions != null)
		{
			for(var i = 0; i < specialActions.Length; ++i)
			{
				var specialAction = specialActions[i];
				if(specialAction == null || specialAction == defaultAction) continue;
				specialAction.SetOwner(stack);
				specialAction.Initialize();
			}
		}

		foreach(var script in _scripts)
			script.OnInitialize();
	}

	/// <summary>
	/// A flying creature asked to go up is offset by 10 on z, so SetZ(50, true) yields z = 40;
	/// walkers and teleporters get 50.
	/// </summary>
	public void SetZ(float value, bool up = false)
	{
		var pos = _transform.position;
		pos.z = value;

		if(moveType == MoveType.Fly && up) pos.z -= 10.0f;

		_transform.position = pos;
	}

	public void InitializeTurn()
	{
		if(defaultAction != null)
			defaultAction.NewTurn();

		if(specialActions != null)
		{
			foreach(var specialAction in specialActions)
			{
				if(specialAction == null) continue;
				specialAction.NewTurn();
			}
		}

		foreach(var script in _scripts)
			script.OnNewTurn();
	}

	/// <summary>
	/// damage and isAlive are passed by reference through the scripts in order, so each script sees
	/// the values left by the one before it. A script returning an enumerator has it run as a
	/// coroutine, wrapped first in an EnumeratorAnimation when a sequence is given so the sequence
	/// can track its completion.
	/// </summary>
	public void RunTakeDamageScripts(AnimationSequence animationSequence, CreatureStack dealer, ActionBase dealerAction,
		BattlePlayerBase dealerPlayer, ref int damage, ref bool isAlive)
	{
		for(var i = 0; i < _scripts.Length; ++i)
		{
			var enm = _scripts[i].OnTakeDamage(dealerAction, dealer, dealerPlayer, ref damage, ref isAlive);
			if(enm != null)
			{
				if(animationSequence != null)
				{
					var enmAnim = EnumeratorAnimation.Acquire(enm);
					animationSequence.Monitor(enmAnim);
					enmAnim.Release();
					enm = enmAnim;
				}

				StartCoroutine(enm);
			}
		}
	}

	/// <summary>
	/// Each script's preventAfterDeath is cleared before OnDeath so the script can set it; the out
	/// value is true if any script set it, and the flag is then left at true on the script.
	/// </summary>
	public void RunDeathScripts(AnimationSequence animationSequence, CreatureStack killer, BattlePlayerBase killerPlayer,
		out bool preventAfterDeath)
	{
		preventAfterDeath = false;

		foreach(var script in _scripts)
		{
			script.preventAfterDeath = false;
			var enm = script.OnDeath(killer, killerPlayer);
			if(enm != null)
			{
				if(animationSequence != null)
				{
					var enmAnim = EnumeratorAnimation.Acquire(enm);
					animationSequence.Monitor(enmAnim);
					enmAnim.Release();
					enm = enmAnim;
				}

				StartCoroutine(enm);
			}

			preventAfterDeath |= script.preventAfterDeath;
			script.preventAfterDeath = true;
		}
	}
	
	/// <summary>
	/// Teleporters pass any tile, flyers are blocked only by a tile holding a creature, and every
	/// other move type uses isPassableThrough2.
	/// </summary>
	public bool CanPassThroughTile(FieldTile tile)
	{
		if(moveType == MoveType.Teleport) return true;
		if(moveType == MoveType.Fly) return !tile.creature;
		return tile.isPassableThrough2;
	}

	public void RunNextCreatureTurnScripts(CreatureStack creature)
	{
		for(var i = 0; i < _scripts.Length; ++i)
		{
			_scripts[i].OnNextCreatureTurn(creature);
		}
	}

	/// <summary>
	/// A null or destroyed animation removes the entry; otherwise it replaces any entry of that
	/// name, including ones loaded in Awake. SetAction checks this map before the subclass clips.
	/// </summary>
	public void SetCustomAnimation(string name, AnimationBase animation)
	{
		if(!animation)
		{
			if(_customAnimations != null)
				_customAnimations.Remove(name);
		}
		else
		{
			if(_customAnimations == null)
				_customAnimations = new Dictionary<string, AnimationBase>(1);
			_customAnimations[name] = animation;
		}
	}

	public void SetDeathSound(string sound)
	{
		var ds = _deathSound;
		_deathSound = PPSoundManager.current.RequestSound(sound);
		if(ds != null) ds.Release();
	}

	/// <summary>
	/// Opacity drops by the frame's deltaTime, so a full opacity of 1 fades out in about one
	/// second. It is started by name so StopCoroutine("AnimateInvisible") can stop it.
	/// </summary>
	private IEnumerator AnimateInvisible()
	{
		_animatingInvisible = true;
		while(opaque.opacity > 0)
		{
			yield return null;
			opaque.opacity -= Time.deltaTime;
		}
		_animatingInvisible = false;
	}

	/// <summary>
	/// Releases the running animation and the idle animation and disarms the rare timer before
	/// starting the new one. When customFps is not positive, the last spriteAnimationProperties
	/// entry with this name supplies the rate, and SetFps is called only for a positive value. The
	/// result is retained and its callback fired by Update; it may be null if no animation was
	/// produced.
	/// </summary>
	private IAnimation SetAction(string actionName, System.Action finished, float customFps)
	{
		_isIdle = false;
		
		if(_currentAnimation != null)
		{
			_currentAnimation.Release();
			_currentAnimation = null;
			_currentAnimationFinished = null;
		}

		if(_currentActiveIdleAnimation != null)
		{
			_currentActiveIdleAnimation.Release();
			_currentActiveIdleAnimation = null;
		}

		_waitForRareTime = 0f;

		AnimationBase customAnimation;
		if(_customAnimations != null && _customAnimations.TryGetValue(actionName, out customAnimation))
		{
			var anim = AnimationBase.GetAnimation(customAnimation);
			anim.SetOwner(stack);
			anim.SetTarget(stack.tile);
			_currentAnimation = anim;
		}
		else
		{
			Play(actionName);
			if(customFps <= 0 && spriteAnimationProperties != null && spriteAnimationProperties.Length > 0)
			{
				for(var i = spriteAnimationProperties.Length - 1; i >= 0; i--)
				{
					if(spriteAnimationProperties[i].name != actionName) continue;
					customFps = spriteAnimationProperties[i].fps;
					break;
				}
			}
			if(customFps > 0) SetFps(customFps);
			_currentAnimation = GetAnimation();
		}

		if(_currentAnimation != null)
		{
			_currentAnimation.Retain();
			_currentAnimation.Play();
			_currentAnimationFinished = finished;
		}

		return _currentAnimation;
	}

	public bool CanIgnoreProximity(CreatureStack stack)
	{
		// Reads the passed stack's creature metadata, not this creature's.
		return stack.creature.metadata.allowIgnoreProximity;
	}

	/// <summary>
	/// Opacity is capped at DeadOpacity and kept as _visibleOpacity so later isVisible toggles
	/// restore the dimmed value: 1 becomes 0.45, while 0.3 stays 0.3. z is set to 140 only when a
	/// BattleScene is current.
	/// </summary>
	protected virtual void ConfigureDeadVisual()
	{		
		var opacity = Mathf.Min(DeadOpacity, this.opaque.opacity);

		this.opaque.opacity = opacity;
		_visibleOpacity = opacity;

		if(SingletonBehaviour<BattleScene>.current)
		{
			var dp = transform.position;
			dp.z = 140f;
			transform.position = dp;
		}
	}

	//
	// MonoBehaviour

	private void Awake()
	{
		_transform = transform;

		OnAwake();

		// Entries with an empty name or no animation are skipped; a later entry with the same name
		// overwrites an earlier one.
		if(customAnimations != null && customAnimations.Length > 0)
		{
			foreach(var customAnimation in customAnimations)
			{
				if(string.IsNullOrEmpty(customAnimation.name) ||
				   customAnimation.animation == null)
					continue;

				if(_customAnimations == null)
					_customAnimations = new Dictionary<string, AnimationBase>(customAnimations.Length);
				
				_customAnimations[customAnimation.name] = customAnimation.animation;
			}
		}

		_deathSound = PPSoundManager.current.RequestSound(deathSound);
		_moveStartSound = PPSoundManager.current.RequestSound(moveStartSound);
		_moveEndSound = PPSoundManager.current.RequestSound(moveEndSound);

		if(preloadSpriteBundles != null && preloadSpriteBundles.Length > 0)
		{
			for(var i = preloadSpriteBundles.Length - 1; i >= 0; i--)
			{
				if(preloadSpriteBundles[i] == null)
					continue;
				preloadSpriteBundles[i].Preload();
			}
		}

		if(preloadSounds != null && preloadSounds.Length > 0)
		{
			_preloadedSounds = new List<PPSound>(preloadSounds.Length);
			for(var i = preloadSounds.Length - 1; i >= 0; i--)
			{
				if(string.IsNullOrEmpty(preloadSounds[i]))
					continue;
				_preloadedSounds.Add(PPSoundManager.current.RequestSound(preloadSounds[i]));
			}
		}
	}

	private void Start()
	{
		OnStart();
		// Captured after the subclass's OnStart so SetAlive can restore it.
		_startOpacity = GetStartOpacity();
	}

	protected virtual void Update()
	{
		// When the timer crosses zero with activeRareEvent set, the rare clip plays only if the
		// creature is idle and the idle animation is at that event. Otherwise the timer is set to
		// one frame's deltaTime, so it lapses again on the next frame and the check repeats each
		// frame.
		if(_waitForRareTime > 0)
		{
			_waitForRareTime -= Time.deltaTime;
			if(_waitForRareTime <= 0f)
			{
				_waitForRareTime = 0f;
				if(!string.IsNullOrEmpty(activeRareEvent))
				{
					if(_currentActiveIdleAnimation != null && _isIdle && _currentActiveIdleAnimation.currentEvent != null && _currentActiveIdleAnimation.currentEvent == activeRareEvent)
					{
						if(!string.IsNullOrEmpty(rareAnimation))
						{
							_currentActiveIdleAnimation.Release();
							_currentActiveIdleAnimation = null;
							Play(rareAnimation);
							// Marks the rare clip so the subclass can return to idle when it
							// stops.
							SetFinishedEvent();
						}
					}
					else
					{
						_waitForRareTime += Time.deltaTime;
					}
				}
				else if(!string.IsNullOrEmpty(rareAnimation))
				{
					if(_currentActiveIdleAnimation != null)
					{
						_currentActiveIdleAnimation.Release();
						_currentActiveIdleAnimation = null;
					}
					Play(rareAnimation);
					SetFinishedEvent();
				}
			}
		}

		// The callback is taken and cleared before it is invoked so that a callback starting a new
		// action keeps its own finished callback.
		if(_currentAnimation != null && _currentAnimation.isFinished)
		{
			_currentAnimation.Release();
			_currentAnimation = null;
			var finished = _currentAnimationFinished;
			_currentAnimationFinished = null;
			if(finished != null) finished();
		}
	}

	/// <summary>
	/// Releases the death sound, preloaded sounds and both retained animations.
	/// </summary>
	protected virtual void OnDestroy()
	{
		if(_deathSound != null)
		{
			PPSoundManager.current.ReleaseSound(_deathSound);
			_deathSound = null;
		}

		if(_preloadedSounds != null)
		{
			for(var i = _preloadedSounds.Count - 1; i >= 0; --i)
			{
				PPSoundManager.current.ReleaseSound(_preloadedSounds[i]);	
			}
			_preloadedSounds.Clear();
		}
		
		if(_currentAnimation != null)
		{
			_currentAnimation.Release();
			_currentAnimation = null;
		}

		if(_currentActiveIdleAnimation != null)
		{
			_currentActiveIdleAnimation.Release();
			_currentActiveIdleAnimation = null;
		}
	}

	protected virtual void OnDrawGizmos()
	{
		var p = transform.position;
		// Marks visualHeight as a 20-unit horizontal line above the pivot.
		Gizmos.DrawLine(p + new Vector3(-10, visualHeight, 0), p + new Vector3(10, visualHeight, 0));
	}

	protected const float DeadOpacity = 0.45f;

	public bool isLookingLeft { get { return _lookLeft; } }
	protected bool _lookLeft = false;
	protected bool _isIdle;

	public abstract void Look(bool left);

	public bool isVisible
	{
		get { return _visible; }
		// Setting it stops a running fade. Hiding sets opacity to 0; showing restores
		// _visibleOpacity, which is the start opacity or the dimmed dead value.
		set
		{
			if(_visible == value) return;

			_visible = value;
			if(_animatingInvisible)
			{
				_animatingInvisible = false;
				StopCoroutine("AnimateInvisible");
			}

			opaque.opacity = value ? _visibleOpacity : 0f;
		}
	}

	private bool _visible = true;
	private bool _animatingInvisible = true;
	private float _visibleOpacity = 1f;
	private float _startOpacity;

	protected abstract float GetStartOpacity();

	/// <summary>
	/// If already invisible, an animated request does nothing, and an instant one acts only when a
	/// fade is running: it stops the fade and sets opacity to 0.
	/// </summary>
	public void MakeInvisible(bool animate)
	{
		if(!_visible)
		{
			if(animate || !_animatingInvisible) return;
			_animatingInvisible = false;
			StopCoroutine("AnimateInvisible");
		}

		_visible = false;

		if(animate) StartCoroutine("AnimateInvisible");
		else opaque.opacity = 0f;
	}

	public IAnimation SetMoving()
	{
		var anim = SetAction(moveAnimation, null, moveFps);
		return anim;
	}
	
	/// <summary>
	/// Returns early while already idle, so callers wanting a restart clear _isIdle first. The idle
	/// clip is retained apart from _currentAnimation, so Update never fires a finished callback for
	/// it.
	/// </summary>
	public void SetIdle()
	{
		if(_isIdle) return;

		_isIdle = true;

		if(_currentActiveIdleAnimation != null)
		{
			_currentActiveIdleAnimation.Release();
			_currentActiveIdleAnimation = null;
		}

		if(_currentAnimation != null)
		{
			_currentAnimation.Stop();
			_currentAnimation.Release();
			_currentAnimation = null;
			_currentAnimationFinished = null;
		}

		_waitForRareTime = 0;

		// A clip set by SetIdleAnimation overrides idleAnimation.
		var clip = _currentIdleAnimation ?? idleAnimation;
		Play(clip);
		_currentActiveIdleAnimation = GetAnimation().Retain();

		if(spriteAnimationProperties != null)
		{
			for(var i = spriteAnimationProperties.Length - 1; i >= 0; i--)
			{
				if(spriteAnimationProperties[i].name != clip) continue;
				if(spriteAnimationProperties[i].fps > 0)
					SetFps(spriteAnimationProperties[i].fps);
				break;
			}
		}

		// The delay is rareInterval, or 5 when not positive, scaled by a random factor in [1 −
		// rareDelta, 1 + rareDelta]; interval 5 with delta 0.2 gives 4 to 6 seconds.
		if(!string.IsNullOrEmpty(rareAnimation))
		{
			var raiRarely = rareInterval;
			var raiDelta = rareDelta;
			if(raiRarely <= 0) raiRarely = 5;
			_waitForRareTime = raiRarely * (1 + raiDelta * (2.0f * Random.value - 1.0f));
		}
	}
	
	public IAnimation SetMoveStart(bool playSound = true)
	{
		if(playSound)
		{
			PPSoundManager.current.PlaySound(_moveStartSound);
		}
		// Returns to idle when the start clip finishes, as SetMoveEnd does.
		return SetAction(moveStartAnimation, SetIdle, 0);
	}
	
	public IAnimation SetMoveEnd(bool playSound = true)
	{
		if(playSound)
		{
			PPSoundManager.current.PlaySound(_moveEndSound);
		}
		return SetAction(moveEndAnimation, SetIdle, 0);
	}

	public IAnimation SetAction(string actionName)
	{
		return SetAction(actionName, SetIdle, 0);
	}

	public IAnimation SetAction(string actionName, System.Action finished)
	{
		return SetAction(actionName, finished, 0);
	}

	public IAnimation SetDamaged()
	{
		return SetAction(damagedAnimation);
	}

	/// <summary>
	/// Returns null without playing the sound when no death animation is set; otherwise the
	/// creature is dimmed by ConfigureDeadVisual when the clip ends.
	/// </summary>
	public IAnimation SetDead(bool playSound = true)
	{
		if(string.IsNullOrEmpty(deathAnimation)) return null;
		
		if(playSound)
		{
			PPSoundManager.current.PlaySound(_deathSound);
		}
		return SetAction(deathAnimation, ConfigureDeadVisual);
	}

	/// <summary>
	/// Undoes the dead dimming by restoring the start opacity before showing and idling.
	/// </summary>
	public void SetAlive()
	{
		_visibleOpacity = _startOpacity;
		opaque.opacity = _startOpacity;
		isVisible = true;

		SetIdle();		
	}
	
	/// <summary>
	/// Restarts idle only when idle and the clip name changed; changing only the rare animation
	/// does not re-arm the timer.
	/// </summary>
	public void SetIdleAnimation(string animation, string rareAnimation)
	{
		var changed = _currentIdleAnimation != animation;
		_currentIdleAnimation = animation;
		this.rareAnimation = rareAnimation;

		if(_isIdle && changed)
		{
			_isIdle = false;
			SetIdle();
		}
	}

	private string _currentIdleAnimation;
	private IAnimation _currentActiveIdleAnimation;
	private float _waitForRareTime;
	private Transform _transform;
	private CreatureScript[] _scripts;

	private IAnimation _currentAnimation;
	private PPSound _deathSound;
	private PPSound _moveStartSound;
	private PPSound _moveEndSound;
	private System.Action _currentAnimationFinished;
	private Dictionary<string, AnimationBase> _customAnimations;

	private CreatureMetadata _metadata;
	public CreatureMetadata metadata
	{
		// Looked up once and cached; Unity's null check makes a destroyed component be fetched
		// again.
		get
		{
			return _metadata != null ? _metadata : (_metadata = GetComponent<CreatureMetadata>());
		}
	}

	private List<PPSound> _preloadedSounds;
}
