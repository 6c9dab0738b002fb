/*
 * Flies a projectile along a Bezier arc between two fixed world positions, startPosition and
 * endPosition, with the control point raised above their midpoint. The height, flight time,
 * one-frame finishEvent and clone-or-restore cleanup work as in the parabola that follows a
 * target. Here z comes from the curve's own interpolation rather than from the field depth, and
 * the spin sign comes from whether the end lies left of the start. Play and
 * ReleaseAnimationSequence start and stop the coroutine by name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using RalteNex;

public class ProjectileParabolaAnimation2 : AnimationBase
{
    public float height;
    public float lengthForHeight;

    public ProjectileBase projectile;
    public bool cloneProjectile;
    public float projectileSpeed;
    public float projectileRotation;
    public Vector3 startPosition;
    public Vector3 endPosition;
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
        // A leftward flight, where end x is less than start x, negates the spin.
        float rotation = endPosition.x - startPosition.x < 0 ? -projectileRotation : projectileRotation;

        // This length sets both the height scaling and the flight time: length 10 at speed 5 takes
        // 2 seconds.
        float length = (endPosition - startPosition).LengthV2();
        float h = height;
        if (lengthForHeight > 0 && length > 0)
        {
            h *= lengthForHeight / length;
        }

        // The control point averages the z of both ends, so depth blends smoothly from start to
        // end along the curve.
        var mid = 0.5f * (startPosition + endPosition) + new Vector3(0, h);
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

        if (alignRotationWithDirection) { projectileTransform.rotation = (mid - startPosition).RotationRightV2(); }

        // startPosition is used exactly as given, including its z.
        projectileTransform.position = startPosition;

        proj.Show();

        float t = 0.0f;
        while (t < time)
        {
            yield return null;

            t += Time.deltaTime;

            float tt = t / time;

            projectileTransform.position = Utilities.Bezier(tt, startPosition, mid, endPosition);

            if (alignRotationWithDirection)
            {
                projectileTransform.rotation = Utilities.BezierDerivative(tt, startPosition, mid, endPosition).RotationRightV2();
            }

            // The spin is applied after any alignment, so with alignment on it adds only this
            // frame's angle.
            if (rotation != 0)
            {
                projectileTransform.rotation = projectileTransform.rotation * Quaternion.AngleAxis(rotation * Time.deltaTime, Vector3.forward);
            }
        }

        proj.Hide();

        // The event is visible for exactly one frame.
        _currentEvent = finishEvent;
        yield return null;
        _currentEvent = null;

        while (waitForProjectileToHide && proj.isHiding) { yield return null; }

        // A clone is destroyed; a shared projectile gets back its saved position and rotation.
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
