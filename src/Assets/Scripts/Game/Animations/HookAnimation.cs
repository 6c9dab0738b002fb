/*
 * Fires a projectile from the owner toward the target with a chain line attached, then pulls it
 * back to where it started. Play picks between the base class's AnimateSkip and the full Animate
 * coroutine, and keeps the running coroutine in _animate so that a replay or
 * ReleaseAnimationSequence can stop it. Animate moves the projectile outward, waits 0.25 seconds,
 * and then returns it at 90% speed. The finishEvent is exposed for one frame, then the coroutine
 * optionally waits for the projectile to hide, and finally it destroys any clones or restores the
 * transform. Line endpoint 0 follows the projectile, while endpoint 1 starts at the launch point
 * and moves to positionChainEnd once the owner's clip reports hookEvent.
 */
using UnityEngine;
using System.Collections;
using RalteNex;

public class HookAnimation : ProjectileAnimation
{
    /// <summary>
    /// Added to line endpoint 0 relative to the projectile; when the owner and target are on
    /// different rows, x is doubled and mirrored by facing.
    /// </summary>
    public Vector2 hookOffset;
    public LineRenderer line;
    public string hookEvent;
    /// <summary>
    /// Offset from the start position that endpoint 1 snaps to after hookEvent; x is mirrored when
    /// the owner looks left.
    /// </summary>
    public Vector2 positionChainEnd;
    
    /// <summary>
    /// Declared here as well, so this class's Play and ReleaseAnimationSequence stop the coroutine
    /// they started themselves.
    /// </summary>
    private IEnumerator _animate;
    
    public override void Play()
    {
        if (_animate != null)
        {
            StopCoroutine(_animate);
            _animate = null;
        }
        
        // The skip path runs only when skipRange is set and both ends exist, and the target is
        // either the owner's own tile or within skipRange.
        if (skipRange >= 0 && owner && target)
        {
            if (owner.tile == target || SingletonBehaviour<BattleScene>.current.GetDistance(owner.tile.index, target.index, null) <= skipRange)
            {
                _isFinished = false;
                _currentEvent = null;
                StartCoroutine(_animate = AnimateSkip());
                return;
            }
        }
        
        _isFinished = false;
        _currentEvent = null;
        StartCoroutine(_animate = Animate());
    }
    
    public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
    {
        if (_animate != null)
        {
            StopCoroutine(_animate);
            _animate = null;
        }
    }
    
    private IEnumerator Animate()
    {
        float offsetX = hookOffset.x;
        float offsetY = hookOffset.y;
        
        bool isDificferenceTileY = false;

        if (owner.tile.tileY != target.tileY)  {
            isDificferenceTileY = true;
        }

        // Example with hookOffset (10,5): on different rows facing right, offsetX is -20, and
        // facing left it is 20. On the same row with the owner left of the target, offsetX is 0
        // and offsetY is 7.5; on the same row with the owner to the right, nothing changes.
        if (isDificferenceTileY && owner.creature.isLookingLeft == false)
            offsetX = -offsetX * 2;
        else if (isDificferenceTileY && owner.creature.isLookingLeft)
            offsetX = offsetX * 2;
        else if (isDificferenceTileY == false && owner.tile.tileX < target.tileX) {
            offsetX = 0f;
            offsetY = hookOffset.y * 1.5f;
        }
        
        Vector3 from = owner.transform.position;
        from.y += projectileOffset.y;
        if (!owner.creature.isLookingLeft)
            from.x += projectileOffset.x;
        else
            from.x -= projectileOffset.x;

        Vector3 to = target.transform.position;
        
        if (target.creature != null && !target.creature.isDead)
        {
            if (isDificferenceTileY) {
                // With projectileTargetOffset.y = 40, a target on a higher tileY gets +20 and a
                // lower one gets +60.
                if (owner.tile.tileY < target.tileY)
                    to.y += projectileTargetOffset.y/2;
                else
                    to.y += projectileTargetOffset.y*1.5f;
            }
            else  {
                to.y += projectileTargetOffset.y;
                if (owner.tile.tileX > target.tileX)
                    to.x -= projectileTargetOffset.x;
                else
                    to.x += projectileTargetOffset.x;
            }
        }
        
        Vector3 direction;
        // distance is the returned length and direction is the unit vector; both legs reuse this
        // distance.
        float distance = (to - from).NormalizeV2(out direction);
        
        // These signs are used only to choose the offsetProgress corrections below.
        int directionX = direction.x == 0 ? 0 : (direction.x < 0 ? -1 : 1);
        int directionY = direction.y == 0 ? 0 : (direction.y < 0 ? -1 : 1);

        
        // The start is moved forward only when the offset is positive and shorter than the whole
        // path.
        if (startPositionOffset > 0f && startPositionOffset < distance)
        {
            distance = distance - startPositionOffset;
            from = from + startPositionOffset * direction;
        }

        float pathPassed = 0.0f;
        
        ProjectileBase projectileToAnimate;
        LineRenderer line;
        
        if (cloneProjectile)
        {
            projectileToAnimate = Instantiate(projectile);
            projectileToAnimate.transform.parent = transform;
            projectileToAnimate.gameObject.SetActive(true);
            
            // Each clone gets its own line, so parallel plays don't share endpoints.
            line = Instantiate(this.line);
            line.transform.parent = projectileToAnimate.transform;
            line.gameObject.SetActive(true);
            
        }
        else
        {
            projectileToAnimate = projectile;
            line = this.line;
        }
        
        Transform projectileTransform = projectileToAnimate.transform;
        Vector3 localPosition = projectileTransform.position;
        Quaternion localRotation = projectileTransform.rotation;
        Vector3 localScale = projectileTransform.localScale;


        if (direction.x < 0 && flipOnRotation)
            projectileTransform.localScale = new Vector3(-localScale.x, localScale.y, localScale.z);

        // Tilts by ±45° when the path is steep (|y| > 0.5), signed by facing;
        // alignRotationWithDirection overrides this tilt afterward.
        if ((direction.y < -0.5 && owner.creature.isLookingLeft) || (direction.y > 0.5 && !owner.creature.isLookingLeft)) {
             projectileTransform.rotation = Quaternion.AngleAxis(45.0f, Vector3.forward);
        }
        if ((direction.y < -0.5 && !owner.creature.isLookingLeft) || (direction.y > 0.5 && owner.creature.isLookingLeft)) {
            projectileTransform.rotation = Quaternion.AngleAxis(-45.0f, Vector3.forward);
        }

        if (alignRotationWithDirection)
        {
            if (direction.x < 0 && flipOnRotation)
                projectileTransform.rotation = Extensions.RotationRightV2(new Vector3(-direction.x, direction.y, direction.z));
            else  {
                projectileTransform.rotation = Extensions.RotationRightV2(direction);
            }
        }
       
        Vector3 startPosition = from;
        // The z is taken from the field's depth for this y, minus 50, to keep the projectile in
        // front.
        startPosition.z = owner.tile.field.GetZForY(startPosition.y) - 50.0f;
        projectileTransform.position = startPosition;
        projectileToAnimate.Show();

        float s = projectileSpeed;
        // When speed is 0 it is derived from the time: for a distance of 300 and a time of 0.5, s
        // is 600.
        if (s == 0f && projectileTime != 0f)
        {
            s = distance / projectileTime;
        }
        
        float offsetProgressX = 0f;
        float offsetProgressY = 0f;
        

        // Endpoint 1 stays anchored at the launch point during the outward leg.
        line.SetPosition(1, new Vector3(startPosition.x, startPosition.y, -1));

        if (directionX == -1 && directionY == -1)
            offsetProgressX = 15f;
        if (directionX == 1 && directionY == -1) {
            offsetProgressX = -10f;
            offsetProgressY = -10f;
        }

        line.gameObject.SetActive(true);
        // The coroutine yields before each step, so movement begins on the next frame; the last
        // step can overshoot by up to s times deltaTime.
        while (pathPassed < distance)
        {
            yield return null;
            
            pathPassed += s * Time.deltaTime;
            
            Vector3 position = from + pathPassed * direction;
            position.z = owner.tile.field.GetZForY(position.y) - 50.0f;
            projectileTransform.position = position;
            
            line.SetPosition(0, new Vector3(position.x + offsetX + offsetProgressX, position.y + offsetY + offsetProgressY, -1));
        }
        
        pathPassed = 0.0f;
        
        // The direction is reversed and the return leg starts from the target end.
        distance = (from - to).NormalizeV2(out direction);
        
        Vector2 positionLine2 = new Vector3(startPosition.x+ positionChainEnd.x, startPosition.y + positionChainEnd.y, -1);
        if (owner.creature.isLookingLeft) {
            positionLine2 = new Vector3(startPosition.x - positionChainEnd.x, startPosition.y + positionChainEnd.y, -1);
        }

        // Pauses at the target before pulling back.
        yield return new WaitForSeconds(0.25f);

        CreatureClip clip = owner.creature as CreatureClip;
    
        while (pathPassed < distance)
        {
            yield return null;
            
            // Travelling at 90% speed, the return takes about 1.11 times as long as the outward
            // leg.
            pathPassed += s * 0.9f * Time.deltaTime;
            
            Vector3 position = to + pathPassed * direction;
            position.z = owner.tile.field.GetZForY(position.y) - 50.0f;
            projectileTransform.position = position;

            line.SetPosition(0, new Vector3(position.x +offsetX + offsetProgressX, position.y + offsetY+offsetProgressY, -1));
            
            // This is checked every frame; once the clip's current event matches, endpoint 1 jumps
            // to the chain end.
            if (clip.lastClipAnimation.currentEvent == hookEvent)
                line.SetPosition(1, positionLine2);
        }
        
        projectileToAnimate.Hide();
        
        // Linked animations can see finishEvent for exactly one frame.
        _currentEvent = finishEvent;
        yield return null;
        _currentEvent = null;
        
        while (waitForProjectileToHide && projectileToAnimate.isHiding)
        {
            yield return null;
        }
        
        // Clones and their line are destroyed; a shared projectile gets back the transform values
        // saved before the flight.
        if (cloneProjectile)
        {
            Destroy(projectileToAnimate.gameObject);
            Destroy(line.gameObject);
        }
        else
        {
            projectileTransform.position = localPosition;
            projectileTransform.rotation = localRotation;
            projectileTransform.localScale = localScale;
        }
        
        // Clearing the handle lets the next Play start without stopping anything.
        _isFinished = true;
        _animate = null;
    }
}
