/*
 * Shows and hides a projectile by switching its sprite animation, opacity and particle systems
 * together. Show and Hide called before Start only record the wanted state in _visible. Start then
 * finds the components and replays that state, so the order of spawn and first call does not
 * matter. While hidden, isHiding stays true until every particle system has died out.
 */
using UnityEngine;

public class SpriteProjectile : ProjectileBase
{
	public ParticleSystem[] particles;
	public ParticleReference[] particleReferences;
	[PPSpriteProperty]
	public string spriteAnimation;

	PPSprite _sprite;
	IPPOpaque _opaque;
	bool _visible;
	bool _started;

	/// <summary>
	/// True only when the projectile is not visible but at least one particle system, direct or
	/// referenced, is still alive.
	/// </summary>
	public override bool isHiding {
		get {
			if (_visible) {
				return false;
			}
			if (particles != null) {
				for (int i = 0; i < particles.Length; i++) {
					if (particles [i] != null && particles [i].IsAlive ()) {
						return true;
					}
				}
			}
			if (particleReferences != null) {
				for (int i = 0; i < particleReferences.Length; i++) {
					if (particleReferences [i] != null && particleReferences [i].IsAlive ()) {
						return true;
					}
				}
			}
			return false;
		}
	}

	public override void Show ()
	{
		_visible = true;
		if (!_started) {
			return;
		}
		if (_opaque != null) {
			_opaque.opacity = 1f;
		}
		if (_sprite != null && !string.IsNullOrEmpty (spriteAnimation)) {
			_sprite.Play (spriteAnimation);
		}
		if (particles != null) {
			foreach (var particle in particles) {
				particle.Play ();
			}
		}
		if (particleReferences != null) {
			foreach (var particle in particleReferences) {
				particle.Play ();
			}
		}
	}

	public override void Hide ()
	{
		_visible = false;
		if (!_started) {
			return;
		}
		if (particles != null) {
			foreach (var particle in particles) {
				particle.Stop ();
			}
		}
		if (particleReferences != null) {
			foreach (var particle in particleReferences) {
				particle.Stop ();
			}
		}
		if (_opaque != null) {
			_opaque.opacity = 0f;
		}
		if (_sprite != null && !string.IsNullOrEmpty (spriteAnimation)) {
			// Only runs when an animation name is set, passing a null name to the sprite instead
			// of the stored one.
			_sprite.Play ((string)null);
		}
	}

	void Start ()
	{
		_started = true;
		_sprite = GetComponent<PPSprite> ();
		_opaque = GetComponent<PPOpacityController> ();
		// Without a separate opacity controller, the sprite's own opacity is used.
		if (_opaque == null) {
			_opaque = _sprite;
		}
		// An empty animation name falls back to the sprite's start animation, so Show always has
		// something to play.
		if (_sprite != null && string.IsNullOrEmpty (spriteAnimation)) {
			spriteAnimation = _sprite.startSprite;
		}
		if (_visible) {
			Show ();
		} else {
			Hide ();
		}
	}

	/// <summary>
	/// Only stores the name; it takes effect on the next Show after Start.
	/// </summary>
	public override void SetAnimation (string animation)
	{
		spriteAnimation = animation;
	}
}
