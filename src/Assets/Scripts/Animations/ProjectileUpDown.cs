/*
 * Shoots a projectile straight up from the owner to a fixed height above the view and hides it
 * there. After waitTime it shows the projectile again above the target and drops it straight down
 * onto the target point. Both legs move at projectileSpeed using the battle-scene TimeController's
 * dt. At the end the projectile returns to its saved position with identity rotation, and
 * finishEvent stays set together with _isFinished rather than being cleared a frame later. Play
 * and ReleaseAnimationSequence start and stop the coroutine by name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using RalteNex;

public class ProjectileUpDownAnimation : AnimationBase
{
    //------------------------------------------------//
    public ProjectileBase projectile;
    public float projectileSpeed;
    public Vector2 projectileOffset;
    public Vector2 projectileTargetOffset;
    public float offscreenOffset;
    public float waitTime;

    //------------------------------------------------//

    bool _isFinished;
    string _currentEvent;

    //------------------------------------------------//

    public string finishEvent = "apply";

    public override string currentEvent
    {
        get { return _currentEvent; }
    }
    public override bool isFinished
    {
        get { return _isFinished; }
    }


    //------------------------------------------------//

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
    //------------------------------------------------//

    IEnumerator Animate()
    {
        // All timing in this coroutine uses this controller's dt.
        TimeController time = AutoSingletonBehaviour<TimeManager>.current.GetController(TimeManager.Controller.BATTLE_SCENE);

        Transform t = projectile.transform;
        Vector3 origin = t.position;

        //------------------------------------------------//

        Vector3 pos = owner.transform.position;
        // The depth is 5 in front of the field's depth for the owner's y, and the x offset is
        // mirrored by the owner's facing.
        pos.z = owner.tile.field.GetZForY(pos.y) - 5.0f;
        pos.y += projectileOffset.y;
        if (owner.creature.isLookingLeft) { pos.x -= projectileOffset.x; } else { pos.x += projectileOffset.x; }

        float startY = pos.y;
        // The peak is a world y taken from orthographicSize plus offscreenOffset and does not
        // depend on the camera's position.
        float targetY = Camera.main.orthographicSize + offscreenOffset;
        // If the start is already at or above the peak, this is zero or negative and the first
        // frame snaps to targetY.
        float distanceToTravel = targetY - startY;

        t.position = pos;
        // Rotated to point upward for the rise; the fall uses -90 to point down.
        t.rotation = Quaternion.AngleAxis(90, Vector3.forward);

        projectile.Show();

        float travelled = 0;
        while (true)
        {
            yield return null;

            travelled += projectileSpeed * time.dt;

            // Snaps exactly to the end height instead of overshooting.
            if (travelled >= distanceToTravel)
            {
                pos.y = targetY;
                t.position = pos;
                break;
            }

            pos.y = startY + travelled;
            t.position = pos;
        }

        projectile.Hide();


        //------------------------------------------------//

        float toWait = waitTime;
        // Pause while the projectile is hidden: waitTime 0.5 waits for half a second of controller
        // time.
        while (toWait > 0)
        {
            yield return null;
            toWait -= time.dt;
        }


        //------------------------------------------------//

        startY = pos.y;

        // The fall takes its x from the target but its depth from the owner's field, and the aim
        // offset is applied only to a living creature.
        pos = target.transform.position;
        pos.z = owner.tile.field.GetZForY(pos.y) - 5.0f;
        if (target.creature != null && !target.creature.isDead)
        {
            pos.y += projectileTargetOffset.y;
            if (!target.creature.creature.isLookingLeft) { pos.x += projectileTargetOffset.x; } else { pos.x -= projectileTargetOffset.x; }
        }

        targetY = pos.y;
        // The projectile reappears at the peak height directly above the target point.
        pos.y = startY;
        t.position = pos;
        t.rotation = Quaternion.AngleAxis(-90, Vector3.forward);
        projectile.Show();

        // Example: a peak at 7 and a target at 1 give a 6-unit fall.
        distanceToTravel = startY - targetY;

        travelled = 0;
        while (true)
        {
            yield return null;

            travelled += projectileSpeed * time.dt;

            if (travelled >= distanceToTravel)
            {
                pos.y = targetY;
                t.position = pos;
                break;
            }

            pos.y = startY - travelled;
            t.position = pos;
        }

        projectile.Hide();

        //------------------------------------------------//

        t.position = origin;
        t.rotation = Quaternion.identity;
        // Unlike the other projectiles, the event is not cleared afterwards and stays set until
        // the next Play.
        _currentEvent = finishEvent;
        _isFinished = true;
    }
}
