/*
 * A covered tile object that may turn out to be a trap. Fliers and null activators are ignored.
 * Otherwise it detaches and rolls probability, then plays a woosh and a particle while the cover
 * fades out over 0.5 s and, for a trap, the trap fades in. A trap then waits, springs shut and
 * applies damage and effect, waits again and fades out. Finally the object waits for the particle
 * to end and destroys itself. Both sounds are requested in Awake and released in OnDestroy.
 */
using FixMath.NET;
using PPTech;
using System.Collections;
using UnityEngine;
using RalteNex;

public class JungleTrap : Activatable
{
	[SerializeField] private PPSprite _coverSprite;
	[SerializeField] private PPSprite _trapSprite;

	[SerializeField]
	[PPSpriteProperty("@_trapSprite")]
	private string _trapSpriteClosed;

	[SerializeField] private ParticleReference _particleEffect;

	[SerializeField][PPSoundAlias] private string _wooshSound;
	[SerializeField][PPSoundAlias] private string _springSound;

	private PPSound _wooshSoundRef;
	private PPSound _springSoundRef;

	[Range(0.0f, 1.0f)]
	public float probability = 0.5f;

	public ActionDamage damage;
	public ActionEffect effect;


	public override bool isPassable
	{
		get
		{
			return true;
		}
	}

	protected override bool canBePassedThrough
	{
		get
		{
			return true;
		}
	}

	public override bool ignoreAbility
	{
		get
		{
			return false;
		}
	}

	public override bool markAsTarget
	{
		get
		{
			return false;
		}
	}

	private void Awake()
	{
		_wooshSoundRef = GlobalSingleton<PPSoundManager>.current.RequestSound(_wooshSound);
		_springSoundRef = GlobalSingleton<PPSoundManager>.current.RequestSound(_springSound);
	}

	private void OnDestroy()
	{
		GlobalSingleton<PPSoundManager>.current.ReleaseSound(_wooshSoundRef);
		_wooshSoundRef = null;
		GlobalSingleton<PPSoundManager>.current.ReleaseSound(_springSoundRef);
		_springSoundRef = null;
	}


	public override IEnumerator Activate(AnimationSequence animationSequence, CreatureStack activator)
	{
		if (activator == null || activator.creature.moveType == MoveType.Fly)
		{
			yield break;
		}

		tile.DetachPlaceable(this);

		// A probability of 0 never traps and 1 always does; only values in between draw from the
		// battle random. For example, 0.5 with a draw of 0.3 is a trap.
		bool isTrap = probability > 0.0f && (probability >= 1.0f || SingletonBehaviour<BattleScene>.current.random.value < probability);

		GlobalSingleton<PPSoundManager>.current.PlaySound(_wooshSoundRef);
		_particleEffect.Play();

		const float CoverAnimationTime = 0.5f;
		
		float time = 0.0f;
		while (time < CoverAnimationTime)
		{
			float t = time / CoverAnimationTime;

			// Cover and trap cross-fade, so at t = 0.25 the cover has opacity 0.75 and the trap
			// 0.25.
			_coverSprite.opacity = 1.0f - t;
			if (isTrap)
			{
				_trapSprite.opacity = t;
			}

			yield return null;
			time += Time.deltaTime;
		}

		_coverSprite.opacity = 0.0f;
		if (isTrap)
		{
			_trapSprite.opacity = 1.0f;
		}

		if (isTrap)
		{
			const float TrapAnimationTime = 0.5f;

			yield return new WaitForSeconds(TrapAnimationTime);

			GlobalSingleton<PPSoundManager>.current.PlaySound(_springSoundRef);
			_trapSprite.Play(_trapSpriteClosed);
			Apply(animationSequence, activator);

			yield return new WaitForSeconds(TrapAnimationTime);

			time = 0.0f;
			while (time < TrapAnimationTime)
			{
				_trapSprite.opacity = 1.0f - time / TrapAnimationTime;

				yield return null;
				time += Time.deltaTime;
			}
		}

		// Destruction waits for the particle effect to finish so it is not cut off.
		while (_particleEffect.IsAlive())
		{
			yield return null;
		}

		Destroy(gameObject);
	}

	private void Apply(AnimationSequence animationSequence, CreatureStack activator)
	{
        if (activator != null && activator.creature.moveType == MoveType.Fly)
        {
            return;
        }

		// Damage is applied only when its maxValue is positive.
		if (damage.maxValue > 0)
		{
			activator.TakeActionDamage(null, null, damage, Fix64.One, animationSequence);
		}
		if (effect.effect != null && effect.successPercent > 0)
		{
			// A successPercent of 100 or more applies without a roll; otherwise 30 applies when it
			// exceeds the random draw in 0..100.
			if (effect.successPercent >= 100 || effect.successPercent > SingletonBehaviour<BattleScene>.current.random.Range(0, 100))
			{
				SingletonBehaviour<BattleScene>.current.AddEffect(effect.effect, null, activator, 1, animationSequence);
			}
		}
	}
}
