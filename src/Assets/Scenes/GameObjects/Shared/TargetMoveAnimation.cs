/*
 * Slides the target creature toward the owner, timed to the owner's current animation. Play picks
 * a coroutine by the owner's creature type, a sprite or a clip creature. The coroutine retains the
 * playback handle, works out how long the animation has left up to syncSpeedEvent, and moves the
 * target across that time. Stop and ReleaseAnimationSequence end the coroutine and release the
 * handle. isFinished reads the same handle, and a missing handle counts as finished.
 */
using System.Collections;
using UnityEngine;
using RalteNex;

public class TargetMoveAnimation : AnimationBase
{
	public EasingType easing;
	public int speedMove = 300;

	public override bool isFinished {
		// The handle checked matches the owner's creature type, the same split Play uses to choose
		// a coroutine.
		get { return owner.creature is CreatureSprite ? _cookie == null || _cookie.isFinished : _cookieClip == null || _cookieClip.isFinished; }
	}

	private PPSpriteAnimationCookie _cookie;
	private IEnumerator _coroutine;
	public string syncSpeedEvent;
	private ClipAnimation _cookieClip;


	public override void Play ()
	{
		// Stopping first leaves at most one coroutine running and at most one handle retained.
		Stop ();
		var creatureSprite = owner.creature as CreatureSprite;
		StartCoroutine (_coroutine = creatureSprite ? MoveCoroutineSprite (creatureSprite) : MoveCoroutine(owner.creature as CreatureClip));
	}

	public override void Stop ()
	{
		if (_coroutine != null) {
			StopCoroutine (_coroutine);
			_coroutine = null;
		}
		if (_cookie != null) {
			_cookie.Release ();
			_cookie = null;
		}
		if (_cookieClip != null)
		{
			_cookieClip.Release();
			_cookieClip = null;
		}
	}
	public override void SetOwner (CreatureStack stack)
	{
		owner = stack;
	}

	public override void ReleaseAnimationSequence (AnimationSequence animationSequence)
	{
		Stop ();
	}

	IEnumerator MoveCoroutine(CreatureClip c)
	{
		// The loop runs once at most; each break is an early exit that still reaches the release
		// code below it.
		while (true)
		{
			// The clip handle is retained before the finished check, so even an early break must
			// release it afterwards.
			_cookieClip = c.lastClipAnimation;
			if (_cookieClip != null){
				_cookieClip.Retain();
			}

			if (_cookieClip == null || _cookieClip.isFinished)
				break;

			if (c.clipController.clip == null)
				break;

			if (c.clipController.clip.clip == null)
				break;

			if (c.clipController.clip.clip.Sequences.Count == 0)
				break;

			var seq = c.clipController.clip.clip.Sequences[0];

			// By default the move ends on the last frame. With syncSpeedEvent set, it ends on the
			// first frame whose first label matches that event.
			int endFrame = seq.Frames.Count - 1;

			if (!string.IsNullOrEmpty(syncSpeedEvent))
			{
				for (int i = 0; i < seq.Frames.Count; i++)
				{
					if (seq.Frames[i].Labels == null || seq.Frames[i].Labels.Length == 0)
						continue;

					if (seq.Frames[i].Labels[0] == syncSpeedEvent)
					{
						endFrame = i;
						break;
					}
				}
			}

			// Example: endFrame 20, currentFrame 12, rateScale 1, frameRate 24 gives 8 frames,
			// which is 8 / 24 ≈ 0.33 s. A zero or negative frame count skips the move.
			int frameCount = endFrame - c.clipController.clip.currentFrame;
			if (frameCount <= 0)
				break;

			float animationTime = frameCount * 1f / (c.clipController.rateScale * c.clipController.clip.frameRate);

			int dir = GetDirection();

			var ownerTile = BattleScene.current.field.GetTileAtIndex(owner.tile.index);
			var startTile = BattleScene.current.field.GetTileAtIndex(target.creature.tile.index);
			// The end tile is the owner's neighbour one step back along the direction from the
			// target, so the target stops next to the owner.
			var endTile = BattleScene.current.field.GetTileAtIndex(ownerTile.index - Utilities.Directions[dir]);

			Vector2 start = startTile.transform.position;
			Vector2 end = endTile.transform.position;

			float distance = Vector2.Distance(start, end);

			// A target already on the end tile does not move.
			if (distance <= 0)
				break;

			float time = 0;
			var tr = target.creature.transform;
			var p = tr.position;
			var f = BattleScene.current.field;

			var e = Easings.easings[easing];
			while (time < animationTime)
			{
				// Eased progress from 0 to 1 drives x and y, while the transform keeps its
				// original z during the slide.
				float t = e(0, 1, time / animationTime);
				p.x = Mathf.Lerp(start.x, end.x, t);
				p.y = Mathf.Lerp(start.y, end.y, t);

				tr.position = p;

				yield return null;
				time += Time.deltaTime;
			}
			// Snaps exactly onto the end point, because the last frame's eased value may stop
			// short of 1. The depth is then reset from the final y.
			p.x = end.x;
			p.y = end.y;
			tr.position = p;
			target.creature.creature.SetZ(f.GetZForY(p.y), false);

			break;
		}
		// Clearing the reference stops a later Stop from stopping a coroutine that has already
		// ended.
		_coroutine = null;

		if (_cookieClip != null){
			_cookieClip.Release();
			_cookieClip = null;
		}
	}
	/// <summary>
	/// Same flow as MoveCoroutine, but frames and events come from the sprite animation and the
	/// time per frame from the sprite.
	/// </summary>
	IEnumerator MoveCoroutineSprite (CreatureSprite c)
	{
		while (true) {
			var sprite = c.sprite;
			var cookie = sprite.GetCookie ();
			_cookie = cookie != null ? cookie.Retain () : null;

			if (_cookie == null || _cookie.isFinished) {
				break;
			}

			var animation = sprite.currentAnimation;
			if (animation == null) {
				break;
			}

			int endFrame = animation.frameCount - 1;
			if (!string.IsNullOrEmpty (syncSpeedEvent)) {
				var events = animation.events;
				if (events != null && events.Length > 0) {
					for (int i = 0; i < events.Length; i++) {
						if (events [i].name == syncSpeedEvent) {
							// Here the event gives its frame directly, and the first event whose
							// name matches wins.
							endFrame = events [i].frame;
							break;
						}
					}
				}
			}
			var frameCount = endFrame - sprite.currentFrame;
			if (frameCount <= 0) {
				break;
			}
			// Example: 6 frames remaining at 0.05 s per frame gives a 0.3 s move.
			float animationTime = frameCount * sprite.GetTimePerFrame ();

			int dir = GetDirection ();

			var ownerTile = BattleScene.current.field.GetTileAtIndex (owner.tile.index);
			var startTile = BattleScene.current.field.GetTileAtIndex (target.creature.tile.index);
			var endTile = BattleScene.current.field.GetTileAtIndex (ownerTile.index - Utilities.Directions [dir]);

			Vector2 start = startTile.transform.position;
			Vector2 end = endTile.transform.position;

			float distance = Vector2.Distance (start, end);

			if (distance <= 0) {
				break;
			}

			float time = 0;
			var tr = target.creature.transform;
			var p = tr.position;
			var f = BattleScene.current.field;

			var e = Easings.easings [easing];
			while (time < animationTime) {
				float t = e (0, 1, time / animationTime);
				p.x = Mathf.Lerp (start.x, end.x, t);
				p.y = Mathf.Lerp (start.y, end.y, t);

				tr.position = p;

				yield return null;
				time += Time.deltaTime;
			}
			p.x = end.x;
			p.y = end.y;
			tr.position = p;
			target.creature.creature.SetZ (f.GetZForY (p.y), false);

			break;
		}
		if (_cookie != null) {
			_cookie.Release ();
			_cookie = null;
		}
		_coroutine = null;
	}

	/// <summary>
	/// Returns the index of the first of the six directions that points from the target toward the
	/// owner, or -1 when none fits, for example when both are on the same tile. dx and dy are the
	/// owner minus the target. An axis direction needs the other delta to be zero. With integer
	/// division, each nonzero component needs a delta of the same sign and at least the same size.
	/// Example: direction (1,0), dx 3, dy 0 gives 3 / 1 = 3 &gt; 0, so it matches.
	/// </summary>
	public int GetDirection ()
	{
		int dx = owner.tile.tileX - target.creature.tile.tileX;
		int dy = owner.tile.tileY - target.creature.tile.tileY;

		int dir = -1;
		for (int i = 0; i < 6; i++) {
			if (Utilities.Directions [i].x == 0 && Utilities.Directions [i].y != 0 && dx == 0 && dy / Utilities.Directions [i].y > 0) {
				dir = i;
				break;
			}
			if (Utilities.Directions [i].y == 0 && Utilities.Directions [i].x != 0 && dy == 0 && dx / Utilities.Directions [i].x > 0) {
				dir = i;
				break;
			}
			if (Utilities.Directions [i].x != 0 && Utilities.Directions [i].y != 0 && dx / Utilities.Directions [i].x > 0 && dy / Utilities.Directions [i].y > 0) {
				dir = i;
				break;
			}
		}
		return dir;
	}
}
