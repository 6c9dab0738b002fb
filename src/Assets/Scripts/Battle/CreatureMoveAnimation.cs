/*
 * Slides the owner's transform to the target tile while the creature's current animation plays.
 * The slide is timed to arrive when the animation reaches a frame marked syncSpeedEvent, or its
 * last frame when there is no such mark. Play stops any earlier run and picks a coroutine by
 * creature type: one reads a clip's first sequence, the other a sprite animation's events. Each
 * coroutine retains the handle it watches, eases x and y from start to end, and snaps to the end.
 * It then sets depth from the final y and releases the handle.
 */
using UnityEngine;
using System.Collections;
using RalteNex;

public class CreatureMoveAnimation : AnimationBase
{
    public string syncSpeedEvent;
    public EasingType easing;

    /// <summary>
    /// Handle watched by the sprite path; it is null whenever no sprite move is running.
    /// </summary>
    PPSpriteAnimationCookie _cookie;
    IEnumerator _coroutine;
    /// <summary>
    /// Handle watched by the clip path; it is released and nulled when the move ends.
    /// </summary>
    ClipAnimation _cookieClip;

    public override bool isFinished {
        get {
            // True when no handle is held, so the move counts as finished before it starts and
            // once its coroutine releases the handle.
            if (owner.creature is CreatureSprite)
                return _cookie == null || _cookie.isFinished;
            else
                return _cookieClip == null || _cookieClip.isFinished;
        }
    }

	public override void Play()
	{
        // Clears any earlier coroutine and handles so that two moves never run at once.
        Stop();

        var c = owner.creature as CreatureSprite;
        // Unity's implicit bool test on the cast result selects the sprite path; any other
        // creature is treated as a clip.
        StartCoroutine(_coroutine = c ? MoveCoroutineSprite(c) : MoveCoroutine(owner.creature as CreatureClip));
	}

	public override void Stop()
	{
        if (_coroutine != null) {
            StopCoroutine(_coroutine);
            _coroutine = null;
        }

        if (_cookie != null) {
            _cookie.Release();
            _cookie = null;
        }

        if (_cookieClip != null) {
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
        // The loop body runs at most once; each break leaves early and falls through to the
        // release below.
        while (true) {
            _cookieClip = c.lastClipAnimation;
            if (_cookieClip != null)
                _cookieClip.Retain();

            if (_cookieClip == null || _cookieClip.isFinished)
                break;

            var clip = c.clipController.clip;
            if (clip == null || clip.clip == null || clip.clip.Sequences.Count == 0)
                break;

            var sequence = c.clipController.clip.clip.Sequences[0];
            var endFrame = sequence.Frames.Count - 1;

            if (!string.IsNullOrEmpty(syncSpeedEvent)) {
                // Only the first label of each frame is compared, and the first match sets the
                // frame the move must end on.
                for (int i = 0; i < sequence.Frames.Count; i++) {
                    if (sequence.Frames[i].Labels == null || sequence.Frames[i].Labels.Length == 0) continue;

                    if (sequence.Frames[i].Labels[0] == syncSpeedEvent) {
                        endFrame = i;
                        break;
                    }
                }
            }

            var frameCount = endFrame - clip.currentFrame;
            if (frameCount <= 0)
                break;

            // Frames left divided by frames per second. Example: 20 frames with the label at 12
            // and the clip at frame 4 gives 8 frames; at rate scale 1 and 24 fps the move lasts
            // 8/24 ≈ 0.33 s.
            var animationTime = frameCount / ((c.clipController).rateScale * clip.frameRate);

            var start = (Vector2)owner.transform.position;
            var end = (Vector2)target.transform.position;

            // until stop animation, move the target
            var time = 0f;
            var tr = owner.transform;
            var p = tr.position;
            var f = BattleScene.current.field;

            var e = Easings.easings[easing];

            // Leaves early if the animation finishes first; the position is still snapped to the
            // end below.
            while (time < animationTime && !_cookieClip.isFinished) {
                var t = e(0f, 1f, time / animationTime);
                p.x = Mathf.Lerp(start.x, end.x, t);
                p.y = Mathf.Lerp(start.y, end.y, t);
                tr.position = p;

                yield return null;
                time += Time.deltaTime;
            }

            p.x = end.x; p.y = end.y;
            tr.position = p;
            // Depth is taken from the final y through the field.
            c.SetZ(f.GetZForY(p.y));

            break;
        }

        _coroutine = null;

        if (_cookieClip != null) {
            _cookieClip.Release();
            _cookieClip = null;
        }
    }

    IEnumerator MoveCoroutineSprite(CreatureSprite c)
    {
        while (true) {
            // setup animation state
            var sprite = c.sprite;
            _cookie = sprite.GetCookie().Retain();

            // finished
            if (_cookie.isFinished)
                break;

            // need the animation to calculate the endFrame
            var anim = sprite.currentAnimation;
            if (anim == null)
                break;

            var endFrame = anim.frameCount - 1;

            if (!string.IsNullOrEmpty(syncSpeedEvent)) {
                var events = anim.events;
                if (events != null && events.Length > 0) {
                    for (var k = 0; k < events.Length; k++) {
                        if (events[k].name == syncSpeedEvent) {
                            // Sprite events carry their frame directly, so no scan over frames is
                            // needed.
                            endFrame = events[k].frame;
                            break;
                        }
                    }
                }
            }

            var frameCount = endFrame - sprite.currentFrame;
            if (frameCount <= 0)
                break;

            // Example: 6 frames left at 0.05 s per frame gives a 0.3 s move.
            var animationTime = frameCount * sprite.GetTimePerFrame();

            var start = (Vector2)owner.transform.position;
            var end = (Vector2)target.transform.position;

            // until stop animation, move the target
            var time = 0f;
            var tr = owner.transform;
            var p = tr.position;
            var f = BattleScene.current.field;

            var e = Easings.easings[easing];

            while (time < animationTime && !_cookie.isFinished) {
                var t = e(0f, 1f, time / animationTime);
                p.x = Mathf.Lerp(start.x, end.x, t);
                p.y = Mathf.Lerp(start.y, end.y, t);
                tr.position = p;

                yield return null;
                time += Time.deltaTime;
            }

            p.x = end.x; p.y = end.y;
            tr.position = p;
            c.SetZ(f.GetZForY(p.y));

            break;
        }

        // Also reached from every early break, so the handle retained at the start of the loop is
        // released.
        _cookie.Release();
        _cookie = null;

        _coroutine = null;
    }
}
