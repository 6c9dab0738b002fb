/*
 * Plays a set of particle systems at the target's position plus an offset, then puts the object
 * back afterwards. Play saves the current position, moves the object and starts every system. The
 * animation counts as finished once no system is alive. Only then is finishEvent reported.
 * ReleaseAnimationSequence stops every system, optionally destroys the object and restores the
 * saved position.
 */
using UnityEngine;

public class TargetParticleAnimation : AnimationBase
{
	public ParticleSystem[] particles;
	public ParticleReference[] particleReferences;
	public bool destroyOnStop;
	public Vector2 offset;
	public string finishEvent;

	private Vector3 _origin;

	public override string currentEvent {
		get {
			// The event is reported only while finished, and null otherwise.
			return !string.IsNullOrEmpty (finishEvent) && isFinished ? finishEvent : null;
		}
	}

	public override bool isFinished {
		get {
			// With no particle arrays at all, the animation is finished at once.
			if (particles == null && particleReferences == null) {
				return true;
			}
			if (particles != null) {
				for (int i = particles.Length - 1; i >= 0; --i) {
					if (particles [i].IsAlive ()) {
						return false;
					}
				}
			}
			if (particleReferences != null) {
				for (int i = particleReferences.Length - 1; i >= 0; --i) {
					if (particleReferences [i].IsAlive ()) {
						return false;
					}
				}
			}
			return true;
		}
	}

	public override void ReleaseAnimationSequence (AnimationSequence animationSequence)
	{
		if (particles != null) {
			for (int i = particles.Length - 1; i >= 0; --i) {
				particles [i].Stop ();
			}
		}
		if (particleReferences != null) {
			for (int i = particleReferences.Length - 1; i >= 0; --i) {
				particleReferences [i].Stop ();
			}
		}
		if (destroyOnStop) {
			Destroy (gameObject);
		}
		transform.position = _origin;
	}

	public override void Play ()
	{
		// Without particles or a target, nothing moves and the origin is not saved.
		if ((particles == null && particleReferences == null) || target == null) {
			return;
		}
		var position = target.transform.position;
		position.x += offset.x;
		position.y += offset.y;
		// The depth comes from the field's depth for the new y, minus 5, rather than from the
		// target's own z.
		position.z = target.field.GetZForY (position.y) - 5;
		// The origin is saved before the move so that release can restore it.
		_origin = transform.position;
		transform.position = position;

		if (particles != null) {
			for(int i = particles.Length - 1; i >= 0; --i) {
				particles[i].Play();
			}
		}
		if (particleReferences != null) {
			for(int i = particleReferences.Length - 1; i >= 0; --i) {
				particleReferences[i].Play();
			}
		}
	}
}
