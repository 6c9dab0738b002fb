/*
 * Moves toward a target tile at a speed taken from moveSpeed, like the plain speed move, and adds
 * a damage event while the owner passes over enemies. During the slide, each frame looks up the
 * tile under the owner's position. Entering a new tile that holds an enemy creature sets
 * currentEvent to outputEventDamage, and entering any other new tile clears it. When the move
 * ends, the same enemy check and six-direction stop walk choose outputEventWithTarget or
 * outputEventWithoutTarget. That end event is held for one frame and then cleared.
 */
using UnityEngine;
using System;
using System.Collections;
using RalteNex;

public class CreatureMoveAnimationSpeedDamage : AnimationBase
{
    public string outputEventWithTarget;
    public string outputEventWithoutTarget;
    /// <summary>
    /// Raised while the owner is over a tile holding an enemy; empty means no event.
    /// </summary>
    public string outputEventDamage;

    /// <summary>
    /// Written by MoveCoroutine both during the slide and for one frame after it.
    /// </summary>
    private string _currentEvent;

    public EasingType easing;

    PPSpriteAnimationCookie _cookie;
    IEnumerator _coroutine;
    ClipAnimation _cookieClip;

    public AnimationSequence animationSequence { get; protected set; }

    public override bool isFinished {
        get {
            if (owner.creature is CreatureSprite)
                return _cookie == null || _cookie.isFinished;
            else
                return _cookieClip == null || _cookieClip.isFinished;
        }
    }

    public override string currentEvent { get { return _currentEvent; } }

    public override void Play()
    {
        Stop();
        _coroutine = MoveCoroutine(owner.creature as CreatureClip);
        StartCoroutine(_coroutine);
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
        // Fixed before moving; when the target tile holds a creature, the destination becomes the
        // tile in front of it on the owner's side.
        var newTarget = target.creature ? GetTarget() : target;

        while (true) {
            _currentEvent = null;

            // The previous pass's handle is released before the current clip is fetched and
            // retained.
            if (_cookieClip != null)
                _cookieClip.Release();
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

            var frameCount = endFrame - clip.currentFrame;
            if (frameCount <= 0)
                break;

            var start = (Vector2)owner.transform.position;
            var end = (Vector2)newTarget.transform.position;
            var distance = Vector2.Distance(start, end);
            // Example: 4 units at moveSpeed 1 takes 4 / 2 = 2 s.
            var animationTime = distance / (c.moveSpeed * 2);
            // After arriving, the next pass starts at the end point, finds distance 0 and leaves
            // the loop.
            if (distance <= 0f)
                break;

            // until stop animation, move the target
            var time = 0f;
            var tr = owner.transform;
            var p = tr.position;
            var f = BattleScene.current.field;

            var e = Easings.easings[easing];

            // Starts as the tile under the owner, so only tiles entered after the start can raise
            // the event.
            FieldTile tile_last = f.GetTileAtPosition(new Vector2(p.x, p.y));
            while (time < animationTime && !_cookieClip.isFinished) {
                var t = e(0f, 1f, time / animationTime);
                p.x = Mathf.Lerp(start.x, end.x, t);
                p.y = Mathf.Lerp(start.y, end.y, t);
                tr.position = p;

                FieldTile tile = f.GetTileAtPosition(new Vector2(p.x, p.y));
                // tile_last moves only onto enemy tiles, so the event stays set while the owner
                // remains on that tile, and stepping onto a tile without an enemy clears it.
                // Example: crossing an empty tile, then an enemy tile, then an empty tile gives no
                // event, then the damage event, then none again.
                if (tile != null && tile != tile_last && tile.creature && BattleScene.current.IsEnemy(owner, null, tile.creature))
                {
                    _currentEvent = !String.IsNullOrEmpty(outputEventDamage) ? outputEventDamage : null;
                    tile_last = tile;
                }
                else if (tile != tile_last)
                {
                    _currentEvent = null;
                }

                yield return null;
                time += Time.deltaTime;
            }

            p.x = end.x; p.y = end.y;
            tr.position = p;
            c.SetZ(f.GetZForY(p.y));
        }

        _coroutine = null;

        // An end event is produced only when a clip handle is still held after the loop.
        if (_cookieClip != null) {
            // Tile distance from the owner's tile to the destination, passed to ShouldStop as the
            // number of steps to check.
            var distance = BattleScene.current.GetDistance(
                owner.tile.index,
                new IntVector2(newTarget.tileX, newTarget.tileY));

            var scene = BattleScene.current;
            var creatureTarget = target;

            _cookieClip.Release();
            _cookieClip = null;

            if (creatureTarget != null && creatureTarget.creature != null) {
                if (scene.IsEnemy(owner, null, creatureTarget.creature)) {
                    _currentEvent = !String.IsNullOrEmpty(outputEventWithTarget) ? outputEventWithTarget : null;
                } else {
                    _currentEvent = !String.IsNullOrEmpty(outputEventWithoutTarget) ? outputEventWithoutTarget : null;
                }
            }

            // A stopping tile on the way, or an empty target, replaces the earlier choice with the
            // without-target event.
            if (ShouldStop(newTarget, distance) || creatureTarget == null || (creatureTarget != null && creatureTarget.creature == null)) {
                _currentEvent = !String.IsNullOrEmpty(outputEventWithoutTarget) ? outputEventWithoutTarget : null;
            }

            // The end event lasts one frame before it is cleared.
            yield return null;
            _currentEvent = null;
        }
    }

    /// <summary>
    /// True if any of the first dist tiles from the owner's tile along the matched direction
    /// reports shouldStop for the owner; false when the offset matches no direction.
    /// </summary>
    bool ShouldStop(FieldTile target, int dist)
    {
        var x = target.tileX - owner.tile.tileX;
        var y = target.tileY - owner.tile.tileY;

        var dir = -1;
        for (var i = 0; i < 6; i++) {
            var dx = Utilities.Directions[i].x;
            var dy = Utilities.Directions[i].y;

            // Integer division tests sign and size together: x / dx is positive only when x has
            // the sign of dx and |x| is at least |dx|. Example: dx 2 with x 1 gives 0, so that
            // direction is passed over.
            if (dx == 0 && dy != 0 && x == 0 && y / dy > 0) {
                dir = i;
                break;
            } else if (dy == 0 && dx != 0 && y == 0 && x / dx > 0) {
                dir = i;
                break;
            } else if (dx != 0 && dy != 0 && x / dx > 0 && y / dy > 0) {
                dir = i;
                break;
            }
        }

        if (dir == -1)
            return false;
        
        var tile = BattleScene.current.field.GetTileAtIndex(owner.tile.index);
        for (var i = 0; i < dist; i++) {
            tile = BattleScene.current.field.GetTileAtIndex(tile.index + Utilities.Directions[dir]);
            if (tile.shouldStop(owner))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the neighbour of the target that lies one direction step back toward the owner. If
    /// no direction matches or no tile exists there, it returns the target.
    /// </summary>
    FieldTile GetTarget()
    {
        var x = target.tileX - owner.tile.tileX;
        var y = target.tileY - owner.tile.tileY;

        var dir = -1;
        for (var i = 0; i < 6; i++) {
            var dx = Utilities.Directions[i].x;
            var dy = Utilities.Directions[i].y;

            if (dx == 0 && dy != 0 && x == 0 && y / dy > 0) {
                dir = i;
                break;
            } else if (dy == 0 && dx != 0 && y == 0 && x / dx > 0) {
                dir = i;
                break;
            } else if (dx != 0 && dy != 0 && x / dx > 0 && y / dy > 0) {
                dir = i;
                break;
            }
        }

        if (dir == -1)
            return target;

        // Subtracting the matched direction from the target's index steps one tile back toward the
        // owner.
        var tile = BattleScene.current.field.GetTileAtIndex(target.index - Utilities.Directions[dir]);
        if (tile)
            return tile;

        return target;
    }
}
