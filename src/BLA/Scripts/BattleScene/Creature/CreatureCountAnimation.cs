/*
 * Shows a change in a stack's count as a short popup: the old number on top fades in, then grows
 * and fades out, and then the new number below fades out. Configure fills both texts, colors their
 * backgrounds by the owning player and pins the popup to the stack's indication, and Play starts
 * the Logic coroutine. When it ends or is stopped, it marks itself finished. It destroys itself
 * unless an animation sequence was set, in which case ReleaseAnimationSequence destroys it.
 */
using System.Collections;
using UnityEngine;

public class CreatureCountAnimation : MonoBehaviour, IAnimation
{
    public PPTextMesh countTopText;
    public PPOpacityController countTopOpacity;
    public PPSprite countTopBackground;
    public PPTextMesh countBottomText;
    public PPOpacityController countBottomOpacity;
    public PPSprite countBottomBackground;

    private bool _isFinished;
    private AnimationSequence _animations;

    public bool isFinished { get { return _isFinished; } }
    public string currentEvent { get { return null; } }

    public void Configure(CreatureStack stack, int from, int to)
    {
        countTopText.textMesh.text = from.ToString();
        countBottomText.textMesh.text = to.ToString();
        var red = stack.player.redIndication;
        countTopBackground.Play(red ? "fight_units_red" : "fight_units_blue");
        countBottomBackground.Play(red ? "fight_units_red" : "fight_units_blue");
        var position = stack.transform.position;
        // Fixed depth of 40 for the popup, keeping the stack's x and y.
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
        // Starts the coroutine by name, so renaming Logic also requires changing this string.
        StartCoroutine("Logic");
    }

    IAnimation IAnimation.Retain() { return this; }
    /// <summary>
    /// Retain and Release do no counting; the object's lifetime is handled by Stop, Logic and
    /// ReleaseAnimationSequence.
    /// </summary>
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

        var time = 0.25f;
        while (true)
        {
            // Yields before each update, so every phase begins on the next frame.
            yield return null;

            time -= Time.deltaTime;
            if (time <= 0f)
            {
                countTopOpacity.opacity = 1f;
                // The bottom number jumps to full opacity only here, at the end of the fade-in.
                countBottomOpacity.opacity = 1f;
                break;
            }
            // With 0.1 s left, opacity is (0.25 - 0.1) / 0.25 = 0.6.
            countTopOpacity.opacity = (0.25f - time) / 0.25f;
        }

        time = 0.5f;
        var t = countTopOpacity.transform;
        while (true)
        {
            yield return null;

            time -= Time.deltaTime;
            if (time <= 0f)
            {
                countTopOpacity.opacity = 0f;
                break;
            }
            // time runs from 0.5 down to 0, so the scale grows from 1 to 2 while opacity drops
            // from 1 to 0.
            var scale = Mathf.Lerp(2f, 1f, time / 0.5f);
            t.localScale = new Vector3(scale, scale, 1f);
            countTopOpacity.opacity = time / 0.5f;
        }

        time = 0.25f;
        while (true)
        {
            yield return null;

            time -= Time.deltaTime;
            if (time <= 0f)
            {
                countBottomOpacity.opacity = 0f;
                break;
            }
            countBottomOpacity.opacity = time / 0.25f;
        }

        _isFinished = true;
        if (_animations == null)
        {
            Destroy(gameObject);
        }
    }
}
