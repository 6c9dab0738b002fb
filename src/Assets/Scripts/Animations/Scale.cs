/*
 * Pulses targetTransform's local scale from its current value to `scale` and back over `time`
 * seconds, half the time each way, then raises finishEvent. The coroutine records the starting
 * scale and the playing state, so Stop can end a pulse at any point and put the scale back. Play
 * stops a running pulse first, so the next pulse records the resting scale rather than a mid-pulse
 * one. Play and Stop start and stop the coroutine by name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScalePulseAnimation : AnimationBase
{
    public Transform targetTransform;
    public Vector3 scale = Vector3.one;
    public float time;

    bool _isFinished;
    string _currentEvent;

    bool _isPlaying;

    Vector3 _originalScale;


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
        this.targetTransform.localScale = _originalScale;
    }

    public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
    {
        this.Stop();
    }

    //-------------------------------------------------//

    IEnumerator Animate()
    {
        _isPlaying = true;
        _originalScale = targetTransform.localScale;
        var t = time * 0.5f;
        while (t > 0)
        {
            // The weight t * 2 / time falls from 1 to 0, moving from the original scale toward
            // `scale`: with time 1, t 0.5 gives the original and t near 0 gives `scale`.
            targetTransform.localScale = Vector3.Lerp(scale, _originalScale, t * 2.0f / time);
            yield return null;
            t -= Time.deltaTime;
        }

        t = time * 0.5f;
        while (t > 0)
        {
            // The weight again falls from 1 to 0, now moving from `scale` back to the original.
            targetTransform.localScale = Vector3.Lerp(_originalScale, scale, t * 2.0f / time);
            yield return null;
            t -= Time.deltaTime;
        }

        // Snaps back exactly, since the last frame may stop short of the original scale.
        targetTransform.localScale = _originalScale;
        // An empty finishEvent is reported as null.
        _currentEvent = !string.IsNullOrEmpty(finishEvent) ? finishEvent : null;
        _isFinished = true;
        _isPlaying = false;
    }
}
