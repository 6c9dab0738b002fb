/*
 * Rocks targetTransform about the z axis `times` times, each swing lasting timePerShake seconds,
 * then restores the starting rotation and raises finishEvent. The coroutine records the starting
 * rotation and the playing state so Stop can end the shake early and restore it. Play stops a
 * shake already running first, so the rotation it records is the resting one. With `times` at 0
 * nothing rotates and the animation finishes on its first step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShakeAnimation : AnimationBase
{
    public Transform targetTransform;
    public float angle;
    public int times;
    public float timePerShake;

    bool _isFinished;
    string _currentEvent;

    bool _isPlaying;

    Quaternion _originalRotation;


    //-------------------------------------------------//

    public string finishEvent = "apply";

    //-------------------------------------------------//

    public override string currentEvent
    {
        get { return _currentEvent; }
    }
    public override bool isFinished
    {
        get { return _isFinished; }
    }

    //-------------------------------------------------//

    public override void Play()
    {
        _isFinished = false;
        _currentEvent = null;

        if (_isPlaying)
        {
            this.Stop();
        }

        StartCoroutine("Animate");
    }

    public override void Stop()
    {
        if (!_isPlaying) { return; }
        StopCoroutine("Animate");
        _isPlaying = false;
        this.targetTransform.rotation = _originalRotation;
    }

    public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
    {
        this.Stop();
    }

    //-------------------------------------------------//

    IEnumerator Animate()
    {
        _isPlaying = true;
        _originalRotation = targetTransform.rotation;
        var period = timePerShake * 0.5f;
        var halfPeriod = timePerShake * 0.25f;
        for (int i = 0; i < times; ++i)
        {
            float t = 0;
            while (t < timePerShake)
            {
                // With timePerShake 1: t 0 gives 0, t 0.25 gives +angle, t 0.5 gives 0, t 0.75
                // gives -angle, which is one full back-and-forth per shake.
                float curAngle = angle * (Mathf.PingPong(t + halfPeriod, period) / halfPeriod - 1);
                // The offset is applied on top of the recorded rotation, so the shake is relative
                // to the resting pose.
                targetTransform.rotation = Quaternion.AngleAxis(curAngle, Vector3.forward) * _originalRotation;
                yield return null;
                t += Time.deltaTime;
            }
        }

        targetTransform.rotation = _originalRotation;
        // An empty finishEvent is reported as null.
        _currentEvent = !string.IsNullOrEmpty(finishEvent) ? finishEvent : null;
        _isFinished = true;
        _isPlaying = false;
    }
}
