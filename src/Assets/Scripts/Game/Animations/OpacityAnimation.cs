using UnityEngine;
using System.Collections;

/// <summary>
/// Fades an IPPOpaque from its current opacity to targetOpacity over time seconds, then reports
/// finishEvent.
/// </summary>
public class OpacityAnimation : AnimationBase
{
    /// <summary>
    /// The target we want to animate. Usually the target animation of this animation is the CreatureClip itself.
    /// </summary>
    [RalteNex.InstanceOf(typeof(IPPOpaque))]
    public Component opaque;

    /// <summary>
    /// The opacity the target is faded to while playing.
    /// </summary>
    public float targetOpacity = 1f;
    
    public float time;
    
    /// <summary>
    /// Event to send to linked animations. Usually a "apply" event is expected to be present in the linked animations. This event happens at the moment the animation finishes playing.
    /// </summary>
    public string finishEvent = "apply";
    
    private bool _isFinished;
    private string _currentEvent;
    private bool _isPlaying;
    
    /// <summary>
    /// Returns the finishEvent as soon as the animation has finished playing, null otherwise.
    /// </summary>
    public override string currentEvent {
        get {
            return _currentEvent;
        }
    }
    
    /// <summary>
    /// Returns true if the animation has finished playing, false otherwise
    /// </summary>
    public override bool isFinished {
        get {
            return _isFinished;
        }
    }
    
    /// <summary>
    /// Starts the animation. Fades the opacity of the target.
    /// </summary>
    public override void Play()
    {
        _isFinished = false;
        _currentEvent = null;
        
        if (_isPlaying)
        {
            Stop();
        }
        
        // Started by name, which is what lets StopCoroutine("Animate") in Stop end it.
        StartCoroutine("Animate");
    }
    
    /// <summary>
    /// Stops the animation if it's playing.
    /// </summary>
    public override void Stop()
    {
        if (!_isPlaying)
        {
            return;
        }
        
        StopCoroutine("Animate");
        
        _isPlaying = false;
    }
    
    /// <summary>
    /// Callback used by the animation sequence to clean up the animation once the sequence has finished playing.
    /// </summary>
    /// <param name="animationSequence">Animation sequence that has finished and wants to clean up this animation.</param>
    public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
    {
        Stop();
    }
    
    private IEnumerator Animate()
    {
        IPPOpaque opaque = this.opaque as IPPOpaque;
        // Without an IPPOpaque the animation finishes at once but still reports finishEvent, so
        // linked animations get their event.
        if (opaque == null)
        {
            _currentEvent = !string.IsNullOrEmpty(finishEvent) ? finishEvent : null;
            _isFinished = true;
            yield break;
        }
        
        _isPlaying = true;
        
        // Starts from the current value, so a replay after Stop fades on from wherever the last
        // run left off.
        float originalOpacity = opaque.opacity;
        
        float t = time;
        
        while (t > 0.0f)
        {
            // t/time runs from 1 down to 0. With time 0.5, original 1 and target 0, opacity is 0.5
            // after 0.25 s. A time of 0 skips the loop.
            opaque.opacity = Mathf.Lerp(targetOpacity, originalOpacity, t/time);

            yield return null;
            
            t -= Time.deltaTime;
        }
        
        // Set exactly, because the last loop frame stops short of the target.
        opaque.opacity = targetOpacity;

        _currentEvent = !string.IsNullOrEmpty(finishEvent) ? finishEvent : null;
        _isFinished = true;
        _isPlaying = false;
    }
}
