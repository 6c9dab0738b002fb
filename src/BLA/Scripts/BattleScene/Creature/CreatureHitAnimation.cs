/*
 * Plays a hit on a stack's health bar: after a fade-in, the span of lost health shrinks from the
 * old value to the new one, then the bar fades out. Configure turns the from and to fractions into
 * crop widths and attaches the bar to the stack's indication, and Play starts the Logic coroutine.
 * FirstPhaseDone, if set, is invoked once when the shrinking ends and is then cleared. A critical
 * hit also pulses the scaler while the span shrinks. When done or stopped, the bar destroys itself
 * unless an animation sequence was set, which then destroys it on release.
 */
using System.Collections;
using System;
using UnityEngine;

public class CreatureHitAnimation : MonoBehaviour, IAnimation
{
    public PPCroppedSprite top;
    public PPCroppedSprite middle;
    public PPCroppedSprite bottom;
    public Transform scaler;

    public PPOpacityController opacity;

    public Action FirstPhaseDone;

    private bool _isFinished;
    private AnimationSequence _animations;

    public bool isFinished { get { return _isFinished; } }
    public string currentEvent { get { return null; } }

    private float _startCrop;
    private float _stopCrop;
    private bool _critical;

    public void Configure(CreatureStack stack, float from, float to, bool critical)
    {
        Configure(stack, from, to, to, to, critical);
    }

    public void Configure(CreatureStack stack, float from, float to, float from2, float to2, bool critical)
    {
        top.Start();
        middle.Start();
        bottom.Start();
        // Crop widths are missing health in pixels: from 0.8 with width 100 gives 20, and to 0.3
        // gives 70.
        _startCrop = (1f - Mathf.Clamp01(from)) * top.width;
        _stopCrop = (1f - Mathf.Clamp01(to)) * top.width;
        _critical = critical;
        var position = stack.transform.position;
        position.z = 40f;
        transform.position = position;
        transform.parent = stack.indication.transform;
    }

    public void SetAnimationSequence(AnimationSequence animationSequence)
    {
        _animations = animationSequence;
    }

    public void SetOwner(CreatureStack stack)
    {
    }

    public void SetTarget(FieldTile tile)
    {
    }

    public void ReleaseAnimationSequence(AnimationSequence animationSequence)
    {
        Destroy(gameObject);
    }

    public void Play()
    {
        StartCoroutine("Logic");
    }

    IAnimation IAnimation.Retain() { return this; }
    RalteNex.IRefCountObject RalteNex.IRefCountObject.Retain() { return this; }
    void RalteNex.IRefCountObject.Release() { }

    void IAnimation.Stop()
    {
        _isFinished = true;
        StopAllCoroutines();
        if (_animations == null)
        {
            Destroy(gameObject);
        }
    }
    
    private IEnumerator Logic()
    {
        // Half a second per full bar width: 20 to 70 on width 100 lasts 50 * 0.5 / 100 = 0.25 s.
        // When from equals to, this is 0 and the shrink loop ends on its first frame.
        var firstPhase = Mathf.Abs(_startCrop - _stopCrop) * 0.5f / top.width;

	    var from = Mathf.FloorToInt(_startCrop);
	    var to = Mathf.FloorToInt(_stopCrop);

        // The top shows the new health from the start.
        top.crop.right = to;
        top.UpdateCrop();

        middle.crop.right = from;
        // With from 20 and to 70 on width 100, the middle is cropped 30 on the left and 20 on the
        // right, leaving the 50-pixel span between new and old health.
        middle.crop.left = Mathf.FloorToInt(middle.width) - to;
        middle.UpdateCrop();

        var time = 0.2f;
        while (true)
        {
            yield return null;

            time -= Time.deltaTime;
            if (time <= 0f)
            {
                opacity.opacity = 1f;
                break;
            }
            opacity.opacity = (0.2f - time) / 0.2f;
        }

        time = 0f;
        while (true)
        {
            yield return null;

            time += Time.deltaTime;
            if (time >= firstPhase)
            {
                break;
            }
            // Moves the middle's right crop from the old value toward the new one, shrinking the
            // lost span.
            var value = Mathf.FloorToInt(Mathf.Lerp(_startCrop, _stopCrop, time / firstPhase));
            middle.crop.right = value;
            middle.UpdateCrop();

            if (_critical)
            {
                // PingPong takes time/firstPhase up to 0.5 and back down, so the scale grows to 2
                // halfway and returns toward 1.
                var scale = 1f + 2f * Mathf.PingPong(time / firstPhase, 0.5f);
                scaler.localScale = new Vector3(scale, scale, 1f);
            }
        }
        middle.opacity = 0f;

        if (FirstPhaseDone != null)
        {
            FirstPhaseDone();
            // Cleared so the callback runs only once; if Stop ends the coroutine first, it is
            // never called.
            FirstPhaseDone = null;
        }

        if (_critical)
        {
            // Restores the scale, since the pulse loop can end before it returns to exactly 1.
            scaler.localScale = Vector3.one;
        }

        time = 0.2f;
        while (true)
        {
            yield return null;

            time -= Time.deltaTime;
            if (time <= 0f)
            {
                opacity.opacity = 0f;
                break;
            }
            opacity.opacity = time / 0.2f;
        }

        _isFinished = true;
        if (_animations == null)
        {
            Destroy(gameObject);
        }
    }
}
