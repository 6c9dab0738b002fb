/*
 * Flies a projectile along a Bezier arc from the owner, with a facing-mirrored offset, to the
 * target. The middle control point sits above the midpoint of the two ends. Flight time is length
 * / projectileSpeed, and each frame the fraction t / time drives both the curve position and,
 * optionally, a rotation along its derivative. On landing it exposes finishEvent for one frame and
 * then destroys a clone or restores the shared projectile's position and rotation. Play and
 * ReleaseAnimationSequence start and stop the coroutine by name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using RalteNex;

public class ProjectileParabolaAnimation : AnimationBase
{
    public float height;
    public float lengthForHeight;

    public ProjectileBase projectile;
    public bool cloneProjectile;
    public float projectileSpeed;
    public float projectileRotation;
    public Vector2 projectileOffset;
    public Vector2 projectileTargetOffset;
    public bool alignRotationWithDirection = true;
    public bool waitForProjectileToHide;

    private bool _isFinished;
    private string _currentEvent;

    //-------------------------------------------------//

    public string finishEvent = "apply"; 

    //-------------------------------------------------//

    public override string currentEvent { get { return _currentEvent; } }
    public override bool isFinished { get { return _isFinished; } }

    //-------------------------------------------------//

    public override void Play()
    {
        _isFinished = false;
        _currentEvent = null;

        this.StartCoroutine("Animate");
    }

    public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
    {
        this.StopCoroutine("Animate");
    }

    //-------------------------------------------------//

    IEnumerator Animate()
    {
		// Spin direction is mirrored by the owner's facing.
		float rotation = owner.creature.isLookingLeft ? -projectileRotation : projectileRotation;
		
		Vector2 origin = owner.transform.position;
        origin.y += projectileOffset.y;
        if (!owner.creature.isLookingLeft) { origin.x += projectileOffset.x; } else { origin.x -= projectileOffset.x; }

        // The aim offset is added only for a living creature, with x mirrored by that creature's
        // facing.
        Vector2 destination = (Vector2)target.transform.position;
        if (target.creature != null && !target.creature.isDead)
        {
            destination.y += projectileTargetOffset.y;
            if (!target.creature.creature.isLookingLeft) { destination.x += projectileTargetOffset.x; } else { destination.x -= projectileTargetOffset.x; }
        }

        float length = (destination - origin).magnitude;
        float h = height;
        // Height scales inversely with distance: height 2 with lengthForHeight 4 gives h 1 at
        // length 8 and h 4 at length 2; a zero length skips the scaling.
        if (lengthForHeight > 0 && length > 0)
        {
            h *= lengthForHeight / length;
        }

        // Used as the middle control point of the curve, lifted h above the midpoint between
        // origin and destination.
        var mid = 0.5f * (origin + destination) + new Vector2(0, h);
        // Example: length 10 at projectileSpeed 5 gives a 2-second flight.
        float time = length / projectileSpeed;

        ProjectileBase proj;
        if (cloneProjectile)
        {
            proj = GameObject.Instantiate(projectile);
            proj.gameObject.SetActive(true);
        }
        else
        {
            proj = projectile;
        }

        Transform projectileTransform = proj.transform;
        Vector3 originPosition = projectileTransform.position;
        Quaternion originRotation = projectileTransform.rotation;

        // The curve leaves the origin heading toward the control point, so this is the initial
        // tangent.
        if (alignRotationWithDirection) { projectileTransform.rotation = (mid - origin).RotationRight(); }
        
        Vector3 pos = origin;
        pos.z = owner.tile.field.GetZForY(pos.y) - 10.0f;
        projectileTransform.position = pos;

        proj.Show();

        float t = 0.0f;
        while (t < time)
        {
            yield return null;
            
            t += Time.deltaTime;
            
            // t is not clamped, so tt can exceed 1 on the final frame.
            float tt = t / time;

            pos = Utilities.Bezier(tt, origin, mid, destination);
            pos.z = owner.tile.field.GetZForY(pos.y) - 10.0f;
            projectileTransform.position = pos;
            
            if (alignRotationWithDirection) 
            { 
                // When alignment is on, this replaces the rotation every frame, so the spin below
                // adds only that frame's small angle instead of accumulating.
                projectileTransform.rotation = Utilities.BezierDerivative(tt, origin, mid, destination).RotationRight();
            }
			
			if (rotation != 0) {
				projectileTransform.rotation = projectileTransform.rotation * Quaternion.AngleAxis(rotation * Time.deltaTime, Vector3.forward);
			}
        }

        proj.Hide();

        // The event is visible for exactly one frame.
        _currentEvent = finishEvent;
        yield return null;
        _currentEvent = null;

        while (waitForProjectileToHide && proj.isHiding) { yield return null; }

        // Scale is never changed here, so only position and rotation need to be restored.
        if (cloneProjectile)
        {
            GameObject.Destroy(proj.gameObject);
        }
        else
        {
            projectileTransform.position = originPosition;
            projectileTransform.rotation = originRotation;
        }
        _isFinished = true;
    }
}
