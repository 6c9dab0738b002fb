/*
 * Brings a projectile in from outside the camera view onto the target point, accelerating as it
 * goes, and raises finishEvent on arrival. The entry line is projectileAngle, mirrored when the
 * current player faces right. A ray cast from the target along that line finds the camera edge,
 * and offscreenOffset pushes the start point further out. The projectile then moves back along the
 * ray until the remaining distance reaches zero. Time comes from the battle-scene TimeController,
 * and Play and ReleaseAnimationSequence start and stop the coroutine by name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using RalteNex;
public class ProjectileOutOfScreenAnimation : AnimationBase
{
    //------------------------------------------------//
    public ProjectileBase projectile;
    public float projectileSpeed;
    public float projectileAcceleration;
    public float projectileAngle;
    public Vector2 projectileTargetOffset;
    public float offscreenOffset;
    public bool alignRotationWithDirection = true;
    public bool waitForProjectileToHide;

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
        // Movement is scaled by this controller's dt rather than Time.deltaTime, so it follows the
        // battle scene's own clock.
        TimeController time = AutoSingletonBehaviour<TimeManager>.current.GetController(TimeManager.Controller.BATTLE_SCENE);

        Transform projectileTransform = projectile.transform;

        Vector3 originPosition = projectileTransform.position;

        // The depth is 5 in front of the field's depth for this y, and the aim offset is applied
        // only to a living creature, with x mirrored by its facing.
        Vector3 pos = (Vector3)target.transform.position;
        pos.z = target.field.GetZForY(pos.y) - 5.0f;
        if (target.creature != null && !target.creature.isDead)
        {
            pos.y += projectileTargetOffset.y;
            if (!target.creature.creature.isLookingLeft) { pos.x += projectileTargetOffset.x; } else { pos.x -= projectileTargetOffset.x; }
        }


        float angle = projectileAngle;
        // Mirroring example: projectileAngle 30 with the player facing right gives 150; direction
        // points from the target out toward the start.
        if (!BattleScene.current.currentPlayer.lookLeft) { angle = 180 - projectileAngle; }
        Vector3 direction = Quaternion.Euler(0, 0, angle) * Vector3.right;

        Camera cam = Camera.main;
        Vector3 camPos = cam.transform.position;
        float orthoSize = cam.orthographicSize;
        float orthoWidth = orthoSize * cam.aspect;
        // World-space view rectangle of the orthographic camera: size 5 and aspect 1.6 give a 16
        // by 10 rect centred on the camera.
        Rect camRect = new Rect(camPos.x - orthoWidth, camPos.y - orthoSize, 2 * orthoWidth, 2 * orthoSize);

        float distance;
        // Without an intersection, the animation finishes at once with finishEvent set, and the
        // projectile is never shown.
        if (!PPGeometry.IntersectRayRect2D(pos, direction, camRect, out distance))
        {
            _currentEvent = finishEvent;
            _isFinished = true;
            yield break;
        }

        distance += offscreenOffset;

        projectileTransform.position = pos + distance * direction;
        // Adding 180 turns the projectile to face back along the ray toward the target.
        if (alignRotationWithDirection) { projectileTransform.rotation = Quaternion.Euler(0, 0, angle + 180); }

        projectile.Show();

        float speed = projectileSpeed;

        // One frame is shown at the start point before any movement.
        yield return null;

        while (true)
        {
            distance -= speed * time.dt;
            // Speed grows by projectileAcceleration once per frame, not scaled by dt.
            speed += projectileAcceleration;

            // On arrival the projectile is snapped exactly onto the target point instead of
            // overshooting.
            if (distance <= 0)
            {
                projectileTransform.position = pos;
                projectile.Hide();
                _currentEvent = finishEvent;
                break;
            }
            projectileTransform.position = pos + distance * direction;

            yield return null;
        }

        // Keeps finishEvent readable for one more frame before it is cleared.
        yield return null;
        _currentEvent = null;

        while (waitForProjectileToHide && projectile.isHiding) { yield return null; }

        projectileTransform.position = originPosition;
        // Rotation is reset to identity rather than to the rotation it had before.
        projectileTransform.rotation = Quaternion.identity;

        _isFinished = true;
    }
}
