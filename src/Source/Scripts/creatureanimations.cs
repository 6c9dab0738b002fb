/*
 * Battle animation components that share one play/finish/event protocol. They range from a pooled
 * adapter that runs a plain IEnumerator as an animation, through one-shot effects (self-destroy,
 * fly-out, tile indicator), timing (a delay and the shared clock that staggers several delays),
 * and effect-based conditionals, to wrappers that place and mirror a lazily loaded child animation
 * from an owner stack and target tile. The last class drives a creature clip through a lift, hover
 * and drop onto a tile next to the target, emitting events on the way. Several classes read
 * BattleScene.current for the current stack and field, and positioning happens in
 * SetOwner/SetTarget, so those calls must come before Play to take effect.
 */
using System.Collections;
using UnityEngine;

using RalteNex;
using System;

/// <summary>
/// Pooled adapter that lets an IEnumerator stand in as an animation; it counts as finished once the
/// enumerator runs out or Stop drops it, and each sequence it is attached to holds one pool
/// reference through Retain/Release.
/// </summary>
public class EnumeratorAnimation : PooledObject<EnumeratorAnimation, IEnumerator>, IAnimation, IEnumerator
{
	IEnumerator _enumerator;

	public bool isFinished { get { return _enumerator == null; } }
	public string currentEvent { get { return null; } }

	/// <summary>
	/// Clearing the field when the enumerator runs out makes isFinished true and keeps later calls
	/// from touching the spent enumerator.
	/// </summary>
	bool IEnumerator.MoveNext()
	{
		if (_enumerator == null)
		{
			return false;
		}

		if (!_enumerator.MoveNext())
		{
			_enumerator = null;
			return false;
		}

		return true;
	}

	void IEnumerator.Reset()
	{
		if (_enumerator != null)
		{
			_enumerator.Reset();
		}
	}

	object IEnumerator.Current { get { return _enumerator != null ? _enumerator.Current : null; } }

	/// <summary>
	/// A null enumerator yields null instead of a pooled instance; otherwise the pool hands the
	/// enumerator to Initialize.
	/// </summary>
	public static EnumeratorAnimation Acquire(IEnumerator enumerator)
	{
		if (enumerator == null)
		{
			return null;
		}

		return PooledObject<EnumeratorAnimation, IEnumerator>.AcquireInternal(enumerator);
	}

	protected override void Initialize(IEnumerator data)
	{
		_enumerator = data;
	}

	/// <summary>
	/// Drops the enumerator so an instance sitting in the pool keeps nothing alive from its last
	/// use.
	/// </summary>
	protected override void Cleanup()
	{
		_enumerator = null;
	}

	/// <summary>
	/// Pairs with the Release in ReleaseAnimationSequence, so attach and release calls must stay
	/// balanced.
	/// </summary>
	public void SetAnimationSequence(AnimationSequence animationSequence)
	{
		Retain();
	}

	public void ReleaseAnimationSequence(AnimationSequence animationSequence)
	{
		Release();
	}

	public void SetOwner(CreatureStack stack) {}
	public void SetTarget(FieldTile tile) {}

	public void Play() {}
	/// <summary>
	/// Stop only ends the iteration and marks it finished; it gives up no pool reference.
	/// </summary>
	void IAnimation.Stop() { _enumerator = null; }
	IAnimation IAnimation.Retain() { return Retain(); }
}

/// <summary>
/// Reports itself finished at once; playing it removes its own GameObject, which Unity carries out
/// at the end of the frame.
/// </summary>
public class DestroyObjectAnimation : AnimationBase
{
	public override bool isFinished
	{
		get
		{
			return true;
		}
	}

	public override void Play()
	{
		Destroy(gameObject);
	}
}

/// <summary>
/// Finishes immediately: Play points every configured OpacityAnimation at the opaque object of the
/// current stack's creature, which must be a Component for the cast to succeed.
/// </summary>
public class CurrentCreatureOpaqueConfigurationAnimation : AnimationBase
{
	public OpacityAnimation[] animations;

	public override string currentEvent { get { return null; } }
	public override bool isFinished { get { return true; } }

	public override void Play()
	{
		if (animations == null)
		{
			return;
		}

		IPPOpaque opaque = BattleScene.current.currentStack.creature.opaque;
		foreach (var a in animations)
		{
			a.opaque = (Component)opaque;
		}
	}
}

public class FlyOutAnimation : AnimationBase
{
	public GameObject flyOutPrototype;

	/// <summary>
	/// The spawned copy; Unity's == treats a destroyed object as null, so isFinished turns true
	/// once the copy is destroyed, and is also true before the first Play.
	/// </summary>
	GameObject _flyOut;

	public override bool isFinished
	{
		get
		{
			return _flyOut == null;
		}
	}

	public override void Play()
	{
		_flyOut = Instantiate(flyOutPrototype);
		// A copy of an inactive prototype is itself inactive, so it is switched on before the tile
		// takes it.
		if (!flyOutPrototype.activeSelf)
		{
			_flyOut.SetActive(true);
		}

		target.AddFlyOut(_flyOut.GetComponent<FlyOut>());
	}
}

/// <summary>
/// Waits a set time, or a time handed out by a shared clock, then exposes finishEvent as its
/// current event.
/// </summary>
public class DelayAnimation : AnimationBase
{
	public DelayAccumulatorAnimation clock;
	public float time;
	public float randomDelta;
	public string finishEvent;

	bool _isPlaying;
	string _currentEvent;

	public override string currentEvent
	{
		get
		{
			return _currentEvent;
		}
	}

	public override bool isFinished
	{
		get
		{
			return !_isPlaying;
		}
	}

	/// <summary>
	/// Restarts from scratch when already running; the string form of StopCoroutine only matches
	/// coroutines started by name, as here.
	/// </summary>
	public override void Play()
	{
		if (_isPlaying)
		{
			StopCoroutine("DoWork");
			_isPlaying = false;
		}
		StartCoroutine("DoWork");
	}


	/// <summary>
	/// Clearing the event means a delay cut short never emits finishEvent.
	/// </summary>
	public override void Stop()
	{
		if (_isPlaying)
		{
			StopCoroutine("DoWork");
			_currentEvent = null;
			_isPlaying = false;
		}
	}

	/// <summary>
	/// StartCoroutine runs this body up to its first yield at once, so _isPlaying is already true
	/// when Play returns; a time of zero or less ends in that same call with the event already set.
	/// </summary>
	IEnumerator DoWork()
	{
		_isPlaying = true;
		_currentEvent = null;

		float time;
		// A clock overrides both time and randomDelta.
		if (clock != null)
		{
			time = clock.GetDelay();
		}
		else
		{
			time = this.time;

			if (randomDelta > 0f)
			{
				// Random.value lies in 0..1, so the offset spans minus to plus half of
				// randomDelta; time 1 with randomDelta 0.4 gives 0.8 to 1.2 seconds.
				time += (0.5f - UnityEngine.Random.value) * randomDelta;
			}
		}

		while (time > 0f)
		{
			yield return null;
			time -= Time.deltaTime;
		}

		// The event stays exposed after finishing until the next Play or Stop.
		_currentEvent = string.IsNullOrEmpty(finishEvent) ? null : finishEvent;
		_isPlaying = false;
	}
}

/// <summary>
/// Clock that hands each caller a growing delay so several DelayAnimations fire one after another;
/// Play restarts the count and the signal event is always exposed.
/// </summary>
public class DelayAccumulatorAnimation : AnimationBase
{
	public string signalEvent;
	public float minDelay;
	public float maxDelay;
	public bool noInitialDelay;

	float _accumulatedDelay;

	public override string currentEvent
	{
		get
		{
			return signalEvent;
		}
	}
	public override bool isFinished
	{
		get
		{
			return true;
		}
	}

	public override void Play()
	{
		_accumulatedDelay = 0f;
	}

	/// <summary>
	/// With minDelay = maxDelay = 0.2, successive calls return 0.2, 0.4, 0.6; with noInitialDelay
	/// they return 0, 0.2, 0.4, so the first caller fires without waiting.
	/// </summary>
	public float GetDelay()
	{
		float interval = minDelay == maxDelay ? maxDelay : UnityEngine.Random.Range(minDelay, maxDelay);
		float result;
		if (noInitialDelay)
		{
			result = _accumulatedDelay;
		}
		else
		{
			result = _accumulatedDelay + interval;
		}

		_accumulatedDelay += interval;
		return result;
	}
}
/// <summary>
/// Shows an indicator on the target tile, using the scene instance when it is already active and
/// otherwise a fresh activated copy; it is finished when that indicator is null or destroyed.
/// </summary>
public class FieldTileIndicatorAnimation : AnimationBase
{
	public FieldTileIndicator indicator;
	public bool useDeadCreatureHeight;

	protected FieldTileIndicator _effectiveIndicator;

	public override string currentEvent
	{
		get
		{
			return null;
		}
	}

	public override bool isFinished
	{
		get
		{
			return !_effectiveIndicator;
		}
	}

	/// <summary>
	/// Stop only clears the reference, which marks the animation finished.
	/// </summary>
	public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
	{
		Stop();
	}

	public override void Play()
	{
		if (indicator.gameObject.activeInHierarchy)
		{
			_effectiveIndicator = indicator;
		}
		else
		{
			_effectiveIndicator = Instantiate(indicator);
			_effectiveIndicator.gameObject.SetActive(true);
		}

		// The indicator is raised by the creature's visual height; a dead creature's height is
		// used only when the tile has no living stack and the flag is set, and 0 when neither
		// exists.
		CreatureStack stack = target.creature;
		if (stack == null && useDeadCreatureHeight)
		{
			stack = target.GetTopDeadCreature();
		}

		target.AddIndicator(_effectiveIndicator, stack ? stack.creature.visualHeight : 0f);
	}

	public override void Stop()
	{
		_effectiveIndicator = null;
	}
}

/// <summary>
/// True when the target holds a living creature the effect can affect; invertCondition flips the
/// result by XOR, so an empty tile with invertCondition set gives true.
/// </summary>
public class EffectConditionalAnimation : ConditionalAnimation
{
	public CreatureStackEffectBuilder effect;
	public bool invertCondition;

	protected override bool ResolveCondition()
	{
		return invertCondition ^ (target.creature && !target.creature.isDead && effect.CanAffect(target.creature));
	}
}

/// <summary>
/// Same rule as above, but tests whether an effect with the builder's class name is already on the
/// creature.
/// </summary>
public class EffectPresentConditionalAnimation : ConditionalAnimation
{
	public CreatureStackEffectBuilder effect;
	public bool invertCondition;

	protected override bool ResolveCondition()
	{
		return invertCondition ^ (target.creature && !target.creature.isDead && target.creature.FindEffect(effect.className) != null);
	}
}

/// <summary>
/// Forwards every call to a child animation and places and mirrors the child's transform from the
/// owner and the target tile.
/// </summary>
public class CreatureStackAnimation : AnimationBase
{
	public CreatureStackAnimationLocation location;
	public CreatureStackAnimationOrientation orientation;
	public bool preserveZ;
	public float zOffset;
	public bool scaleWithTarget;
	public AnimationBase animation;

	AnimationBase _loadedAnimation;
	/// <summary>
	/// Unmirrored scale, taken the first time orientation is applied; zero means not yet taken, so
	/// each flip starts from the original and a base x of 1 gives -1 for one facing and 1 again for
	/// the other, never a double flip.
	/// </summary>
	Vector3 _loadedAnimationScale;

	/// <summary>
	/// Loaded on first use through GetAnimation; Unity's null check means a destroyed child is
	/// loaded again.
	/// </summary>
	public AnimationBase loadedAnimation
	{
		get
		{
			if (_loadedAnimation == null)
			{
				_loadedAnimation = AnimationBase.GetAnimation(animation);
			}

			return _loadedAnimation;
		}
	}

	public override string currentEvent
	{
		get
		{
			return loadedAnimation.currentEvent;
		}
	}

	public override bool isFinished
	{
		get
		{
			return loadedAnimation.isFinished;
		}
	}

	public override void Play()
	{
		loadedAnimation.Play();
	}

	public override void Stop()
	{
		loadedAnimation.Stop();
	}

	public override void SetAnimationSequence(AnimationSequence animationSequence)
	{
		loadedAnimation.SetAnimationSequence(animationSequence);
	}

	public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
	{
		loadedAnimation.ReleaseAnimationSequence(animationSequence);
	}

	public override void SetOwner(CreatureStack stack)
	{
		loadedAnimation.SetOwner(stack);
		if (orientation == CreatureStackAnimationOrientation.AsOwner && stack)
		{
			Transform t = loadedAnimation.transform;
			if (_loadedAnimationScale == Vector3.zero)
			{
				_loadedAnimationScale = t.localScale;
			}

			Vector3 scale = _loadedAnimationScale;
			if (stack.creature.isLookingLeft)
			{
				scale.x = -scale.x;
			}

			t.localScale = scale;
		}
	}

	public override void SetTarget(FieldTile tile)
	{
		loadedAnimation.SetTarget(tile);
		Transform t = loadedAnimation.transform;
		// Anchors on the creature when the tile is occupied; an empty tile gets its depth from the
		// field for its y.
		Vector3 position = tile.creature ? tile.creature.creature.transform.position : tile.transform.position;
		if (!tile.creature)
		{
			position.z = tile.field.GetZForY(position.y);
		}

		if (location == CreatureStackAnimationLocation.Top && tile.creature)
		{
			position.y += tile.creature.creature.visualHeight;
		}

		// preserveZ keeps the child's current depth and ignores both the computed depth and
		// zOffset.
		if (preserveZ)
		{
			position.z = t.position.z;
		}
		else
		{
			position.z += zOffset;
		}

		t.position = position;
		// AsTarget mirrors when the target faces right, the opposite of the AsOwner rule.
		if (orientation == CreatureStackAnimationOrientation.AsTarget && tile && tile.creature)
		{
			if (_loadedAnimationScale == Vector3.zero)
			{
				_loadedAnimationScale = t.localScale;
			}

			Vector3 scale = _loadedAnimationScale;
			// When the target's facing disagrees with the sign of the child's world x scale, the
			// local x sign is toggled from its current state; when they agree the base scale is
			// restored. Base x 1, unflipped parent, target looking left: mismatch, so local x
			// becomes -1.
			if (scaleWithTarget) {
				if (tile.creature.creature.isLookingLeft != t.lossyScale.x < 0f) {
					if (t.localScale.x < 0f == scale.x < 0f)
						scale.x = -scale.x;
				}
			} else if (!tile.creature.creature.isLookingLeft) {
				scale.x = -scale.x;
			}

			t.localScale = scale;
		}
	}
}

/// <summary>
/// Like CreatureStackAnimation, but each of owner and target can come from a configured source: the
/// value passed in, none, the current stack, the other role, or the sequence's Extra1/Extra2
/// parameters.
/// </summary>
public class CreatureStackConfigureAnimation : AnimationBase
{
	public CreatureStackAnimationLocation location;
	public CreatureStackAnimationOrientation orientation;
	public bool preserveZ;
	public float zOffset;
	public AnimationBase animation;
	public CreatureStackAnimationConfigureSource ownerSource = CreatureStackAnimationConfigureSource.Owner;
	public CreatureStackAnimationConfigureSource targetSource = CreatureStackAnimationConfigureSource.Target;

	AnimationBase _loadedAnimation;
	Vector3 _loadedAnimationScale;

	public AnimationBase loadedAnimation
	{
		get
		{
			if (_loadedAnimation == null)
			{
				_loadedAnimation = AnimationBase.GetAnimation(animation);
			}

			return _loadedAnimation;
		}
	}

	public override string currentEvent
	{
		get
		{
			return loadedAnimation.currentEvent;
		}
	}

	public override bool isFinished
	{
		get
		{
			return loadedAnimation.isFinished;
		}
	}

	public override void Play()
	{
		loadedAnimation.Play();
	}

	public override void Stop()
	{
		loadedAnimation.Stop();
	}

	/// <summary>
	/// Extra sources are read here, before the sequence reaches the child, since SetOwner and
	/// SetTarget ignore them.
	/// </summary>
	public override void SetAnimationSequence(AnimationSequence animationSequence)
	{
		if (ownerSource == CreatureStackAnimationConfigureSource.Extra1) {
			SetOwnerInternal(animationSequence.GetExtra(ActionExtraParameter.Extra1).AsCreatureStack());
		} else if (ownerSource == CreatureStackAnimationConfigureSource.Extra2) {
			SetOwnerInternal(animationSequence.GetExtra(ActionExtraParameter.Extra2).AsCreatureStack());
		}

		if (targetSource == CreatureStackAnimationConfigureSource.Extra1) {
			SetTargetInternal(animationSequence.GetExtra(ActionExtraParameter.Extra1).AsFieldTile());
		} else if (targetSource == CreatureStackAnimationConfigureSource.Extra2) {
			SetTargetInternal(animationSequence.GetExtra(ActionExtraParameter.Extra2).AsFieldTile());
		}

		loadedAnimation.SetAnimationSequence(animationSequence);
	}

	public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
	{
		loadedAnimation.ReleaseAnimationSequence(animationSequence);
	}

	public override void SetOwner(CreatureStack stack)
	{
		if (ownerSource == CreatureStackAnimationConfigureSource.Owner) {
			SetOwnerInternal(stack);
		} else if (ownerSource == CreatureStackAnimationConfigureSource.None) {
			SetOwnerInternal(null);
		} else if (ownerSource == CreatureStackAnimationConfigureSource.CurrentStack) {
			SetOwnerInternal(BattleScene.current.currentStack);
		}

		// A target taken from the owner is set here, and an owner taken from the target is set in
		// SetTarget.
		if (targetSource == CreatureStackAnimationConfigureSource.Owner) {
			SetTargetInternal(stack ? stack.tile : null);
		}
	}

	public override void SetTarget(FieldTile tile)
	{
		if (targetSource == CreatureStackAnimationConfigureSource.Target) {
			SetTargetInternal(tile);
		} else if (targetSource == CreatureStackAnimationConfigureSource.None) {
			SetTargetInternal(null);
		} else if (targetSource == CreatureStackAnimationConfigureSource.CurrentStack) {
			SetTargetInternal(BattleScene.current.currentStack ? BattleScene.current.currentStack.tile : null);
		}

		if (ownerSource == CreatureStackAnimationConfigureSource.Target) {
			SetOwnerInternal(tile ? tile.creature : null);
		}
	}

	void SetOwnerInternal(CreatureStack stack)
	{
		loadedAnimation.SetOwner(stack);
		if (stack && orientation == CreatureStackAnimationOrientation.AsOwner)
		{
			Transform t = loadedAnimation.transform;
			if (_loadedAnimationScale == Vector3.zero)
			{
				_loadedAnimationScale = t.localScale;
			}

			Vector3 scale = _loadedAnimationScale;
			if (stack.creature.isLookingLeft)
			{
				scale.x = -scale.x;
			}

			t.localScale = scale;
		}
	}

	/// <summary>
	/// A null tile still reaches the child but leaves the transform untouched; the AsTarget
	/// mirroring here has no scaleWithTarget option.
	/// </summary>
	void SetTargetInternal(FieldTile tile)
	{
		loadedAnimation.SetTarget(tile);
		if (!tile)
		{
			return;
		}
		Transform t = loadedAnimation.transform;
		Vector3 position = tile.creature ? tile.creature.creature.transform.position : tile.transform.position;
		if (!tile.creature)
		{
			position.z = tile.field.GetZForY(position.y);
		}

		if (location == CreatureStackAnimationLocation.Top && tile.creature)
		{
			position.y += tile.creature.creature.visualHeight;
		}

		if (preserveZ)
		{
			position.z = t.position.z;
		}
		else
		{
			position.z += zOffset;
		}

		t.position = position;
		if (orientation == CreatureStackAnimationOrientation.AsTarget && tile && tile.creature)
		{
			if (_loadedAnimationScale == Vector3.zero)
			{
				_loadedAnimationScale = t.localScale;
			}

			Vector3 scale = _loadedAnimationScale;
			if (!tile.creature.creature.isLookingLeft)
			{
				scale.x = -scale.x;
			}

			t.localScale = scale;
		}
	}
}

/// <summary>
/// Ignores the owner and tile passed in and always uses the battle's current stack and its tile, so
/// SetTarget needs a current stack.
/// </summary>
public class CurrentCreatureStackAnimation : AnimationBase
{
	public CreatureStackAnimationLocation location;
	public CreatureStackAnimationOrientation orientation;
	public bool preserveZ;
	public float zOffset;
	public AnimationBase animation;

	AnimationBase _loadedAnimation;
	Vector3 _loadedAnimationScale;

	public AnimationBase loadedAnimation
	{
		get
		{
			if (_loadedAnimation == null)
			{
				_loadedAnimation = AnimationBase.GetAnimation(animation);
			}

			return _loadedAnimation;
		}
	}

	public override string currentEvent
	{
		get
		{
			return loadedAnimation.currentEvent;
		}
	}

	public override bool isFinished
	{
		get
		{
			return loadedAnimation.isFinished;
		}
	}

	public override void Play()
	{
		loadedAnimation.Play();
	}

	public override void Stop()
	{
		loadedAnimation.Stop();
	}

	public override void SetAnimationSequence(AnimationSequence animationSequence)
	{
		loadedAnimation.SetAnimationSequence(animationSequence);
	}

	public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
	{
		loadedAnimation.ReleaseAnimationSequence(animationSequence);
	}

	public override void SetOwner(CreatureStack stack)
	{
		stack = BattleScene.current.currentStack;

		loadedAnimation.SetOwner(stack);
		if (orientation == CreatureStackAnimationOrientation.AsOwner && stack)
		{
			Transform t = loadedAnimation.transform;
			if (_loadedAnimationScale == Vector3.zero)
			{
				_loadedAnimationScale = t.localScale;
			}

			Vector3 scale = _loadedAnimationScale;
			if (stack.creature.isLookingLeft)
			{
				scale.x = -scale.x;
			}

			t.localScale = scale;
		}
	}

	public override void SetTarget(FieldTile tile)
	{
		tile = BattleScene.current.currentStack.tile;

		loadedAnimation.SetTarget(tile);
		Transform t = loadedAnimation.transform;
		Vector3 position = tile.creature ? tile.creature.creature.transform.position : tile.transform.position;
		if (!tile.creature)
		{
			position.z = tile.field.GetZForY(position.y);
		}

		if (location == CreatureStackAnimationLocation.Top && tile.creature)
		{
			position.y += tile.creature.creature.visualHeight;
		}

		if (preserveZ)
		{
			position.z = t.position.z;
		}
		else
		{
			position.z += zOffset;
		}

		t.position = position;
		if (orientation == CreatureStackAnimationOrientation.AsTarget && tile && tile.creature)
		{
			if (_loadedAnimationScale == Vector3.zero)
			{
				_loadedAnimationScale = t.localScale;
			}

			Vector3 scale = _loadedAnimationScale;
			if (!tile.creature.creature.isLookingLeft)
			{
				scale.x = -scale.x;
			}

			t.localScale = scale;
		}
	}
}

/// <summary>
/// Moves the owner creature clip: rises by height over timeUp seconds, jumps across above the
/// landing tile, pauses, then eases down, emitting events at each stage; isFinished follows the
/// retained clip animation for non-sprite creatures.
/// </summary>
public class CreatureMoveAnimationSpeedUp : AnimationBase
{
	public string outputEventWithTarget;
	public string outputEventWithoutTarget;
	public string outputEventDamage;

	string _currentEvent;

	public EasingType easing;
	public int height = 400;
	public float timeUp = 0.4f;

	public AnimationSequence animationSequence
	{
		get;
		protected set;
	}

	PPSpriteAnimationCookie _cookie;
	IEnumerator _coroutine;
	ClipAnimation _cookieClip;

	public override bool isFinished
	{
		get
		{
			if (owner.creature is CreatureSprite)
			{
				return _cookie == null || _cookie.isFinished;
			}
			else
			{
				return _cookieClip == null || _cookieClip.isFinished;
			}
		}
	}

	public override string currentEvent
	{
		get
		{
			return _currentEvent;
		}
	}

	/// <summary>
	/// Stop first releases any coroutine and clip animation from an earlier run.
	/// </summary>
	public override void Play()
	{
		Stop();
		_coroutine = MoveCoroutine(owner.creature as CreatureClip);
		StartCoroutine(_coroutine);
	}

	public override void Stop()
	{
		if (_coroutine != null)
		{
			StopCoroutine(_coroutine);
			_coroutine = null;
		}

		if (_cookie != null)
		{
			_cookie.Release();
			_cookie = null;
		}

		if (_cookieClip != null)
		{
			_cookieClip.Release();
			_cookieClip = null;
		}
	}

	public override void SetOwner(CreatureStack stack)
	{
		owner = stack;
	}

	public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
	{
		Stop();
	}

	IEnumerator MoveCoroutine(CreatureClip c)
	{
		// An occupied target tile makes the creature land one step short of it, on the tile
		// GetTarget finds.
		FieldTile newTarget = target.creature ? GetTarget () : target;
		while (true)
		{
			_currentEvent = null;

			_cookieClip = c.lastClipAnimation;
			if (_cookieClip != null)
			{
				_cookieClip.Retain();
			}


			// The loop ends when the clip animation is missing or done, the clip has no sequences,
			// no frames remain, or start and end coincide.
			if (_cookieClip == null || _cookieClip.isFinished)
				break;

			if (c.clipController.clip == null || c.clipController.clip.clip == null || c.clipController.clip.clip.Sequences.Count == 0)
				break;

			FTRuntime.SwfClipAsset.Sequence s = c.clipController.clip.clip.Sequences[0];

			// Frames left in the first sequence; 30 frames with the clip on frame 29 gives 0 and
			// stops the loop.
			int endFrame = s.Frames.Count - 1;

			int frameCount = endFrame - c.clipController.clip.currentFrame;

			if (frameCount <= 0)
				break;

			Vector2 start = owner.transform.position;
			Vector2 end = newTarget.transform.position;

			Vector2 up = owner.transform.position + new Vector3(0, height, 0);

			float distance = Vector2.Distance(start, end);
			// Descent time is distance over three times moveSpeed; 300 units at moveSpeed 100
			// takes 1 second.
			float animationTime =  distance / (c.moveSpeed*3f);

			if (distance <= 0f)
				break;

			float time = 0f;

			Transform tr = owner.transform;

			Vector3 p = tr.position;

			Field f = BattleScene.current.field;
			EasingFunc e = Easings.easings[easing];

			float _t = 0f;

			while (_t < timeUp)
			{
				tr.localPosition = Vector3.Lerp(start, up, _t/timeUp);
				yield return null;
				_t += Time.deltaTime;
			}

			p.x = up.x;
			p.y = up.y;

			// Keeps the raised height but jumps straight over the landing point.
			tr.position = new Vector2(end.x, up.y);

			yield return new WaitForSeconds (0.25f);

			// This event stays exposed through the descent until the damage event replaces it.
			_currentEvent = string.IsNullOrEmpty(outputEventWithTarget) ? null : outputEventWithTarget;

			yield return null;

			_cookieClip = c.lastClipAnimation;
			if (_cookieClip != null)
			{
				_cookieClip.Retain();
			}

			// Only y eases from the raised height to the landing height using the configured
			// easing; the drop ends early if the clip finishes, and the next lines snap exactly
			// onto the end.
			while (time < animationTime && !_cookieClip.isFinished)
			{
				float t = e(0f, 1f, time / animationTime);

				p.x = Mathf.Lerp(end.x, end.x, t);
				p.y = Mathf.Lerp(up.y, end.y, t);

				tr.position = p;

				yield return null;
				time += Time.deltaTime;
			}

			p.x = end.x;
			p.y = end.y;
			tr.position = p;

			_currentEvent = string.IsNullOrEmpty(outputEventDamage) ? null : outputEventDamage;

			yield return null;

			// Depth is recomputed from the new y so the creature sorts correctly at its landing
			// row.
			c.SetZ(f.GetZForY(p.y), false);

		}

		_coroutine = null;

		// Final event: with-target when the target tile holds an enemy, otherwise without-target;
		// a blocked path or an empty target forces without-target. It lasts one frame and is then
		// cleared.
		if (_cookieClip != null)
		{
			int _distance = BattleScene.current.GetDistance (owner.tile.index, new IntVector2(newTarget.tileX, newTarget.tileY), null);

			BattleScene scene = BattleScene.current;
			FieldTile creatureTarget = target;


			_cookieClip.Release();
			_cookieClip = null;

			// check event
			if (creatureTarget != null && creatureTarget.creature != null) {
				if (scene.IsEnemy (owner, null, creatureTarget.creature, null)) {
					_currentEvent = string.IsNullOrEmpty(outputEventWithTarget) ? null : outputEventWithTarget;
				} else {
					_currentEvent = string.IsNullOrEmpty(outputEventWithoutTarget) ? null : outputEventWithoutTarget;			
				}
			}

			if (ShouldStop (newTarget, _distance) || creatureTarget == null || (creatureTarget != null && creatureTarget.creature == null)) {
				_currentEvent = string.IsNullOrEmpty (outputEventWithoutTarget) ? null : outputEventWithoutTarget;			
			}

			yield return null;
			_currentEvent = null;
		}
	}

	/// <summary>
	/// Finds the first of the six directions whose signs match the offset to the target (integer
	/// division needs the same sign and at least the step's size, and a diagonal matches any offset
	/// in its quadrant), then walks dist tiles from the owner, returning true if any tile asks the
	/// owner to stop; with no match it returns false.
	/// </summary>
	bool ShouldStop(FieldTile target, int dist)
	{
		int dx = target.tileX - owner.tile.tileX;
		int dy = target.tileY - owner.tile.tileY;

		int d = -1;

		for (int i = 0; i < 6; i++)
		{
			int x = Utilities.Directions[i].x;
			int y = Utilities.Directions[i].y;

			if (x == 0 && y != 0)
			{
				if (dx == 0 && dy / y > 0)
				{
					d = i;
					break;
				}
			}
			else if (x != 0 && y == 0)
			{
				if (dy == 0 && dx / x > 0)
				{
					d = i;
					break;
				}
			}
			else if (x != 0 && y != 0)
			{
				if (dx / x > 0 && dy / y > 0)
				{
					d = i;
					break;
				}
			}
		}

		if (d == -1)
		{
			return false;
		}

		FieldTile current = BattleScene.current.field.GetTileAtIndex(owner.tile.index);
		for (int i = 0; i < dist; i++)
		{
			current = BattleScene.current.field.GetTileAtIndex(current.index + Utilities.Directions[d]);
			if (current.shouldStop(owner))
				return true;
		}

		return false;
	}

	/// <summary>
	/// Uses the same direction search and returns the tile one step back from the target toward the
	/// owner, or the target itself when no direction matches or that tile does not exist.
	/// </summary>
	FieldTile GetTarget()
	{
		int dx = target.tileX - owner.tile.tileX;
		int dy = target.tileY - owner.tile.tileY;

		int d = -1;

		for (int i = 0; i < 6; i++)
		{
			int x = Utilities.Directions[i].x;
			int y = Utilities.Directions[i].y;

			if (x == 0 && y != 0)
			{
				if (dx == 0 && dy / y > 0)
				{
					d = i;
					break;
				}
			}
			else if (x != 0 && y == 0)
			{
				if (dy == 0 && dx / x > 0)
				{
					d = i;
					break;
				}
			}
			else if (x != 0 && y != 0)
			{
				if (dx / x > 0 && dy / y > 0)
				{
					d = i;
					break;
				}
			}
		}

		if (d == -1)
		{
			return target;
		}

		FieldTile fTile = BattleScene.current.field.GetTileAtIndex(target.index - Utilities.Directions[d]);

		if (fTile)
		{
			return fTile;
		}

		return target;

	}
}
