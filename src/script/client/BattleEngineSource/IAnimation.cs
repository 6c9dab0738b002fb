/*
 * Reference-counted animation contract that binds an animation to an owner stack, a target tile
 * and animation sequences, and lets it be played and stopped.
 */
using UnityEngine;

public interface IAnimation : RalteNex.IRefCountObject
{
	/// <summary>
	/// The new modifier hides the base Retain, so callers get an IAnimation back instead of the
	/// base type.
	/// </summary>
	new IAnimation Retain();
	bool isFinished { get; }
	string currentEvent { get; }

	void SetAnimationSequence( AnimationSequence animationSequence );
	void SetOwner( CreatureStack stack );
	void SetTarget( FieldTile tile );
	void ReleaseAnimationSequence( AnimationSequence animationSequence );

	void Play();
	void Stop();
}
