using UnityEngine;
using System.Collections;

/// <summary>
/// <para>Triggers rate and speed bursts for a limited amount of time for particles spawned outside this animation's scope.</para>
/// <para>It replaces old animation code for particles which you can't create a particleReference for without creating depth layer fighting.</para>
/// </summary>
public class ParticleEmissionAnimation : AnimationBase
{
    /// <summary>
    /// The particle systems to trigger the rate and/or speed bursts for.
    /// </summary>
    public ParticleSystem particles;
    
    /// <summary>
    /// Factor to scale the rate of the particles in this animation with. The factor is multiplied with the original rate of the particles' emission and applied while playing.
    /// </summary>
    public float rateFactor = 1.0f;
    
    /// <summary>
    /// Factor to scale the speed of the particles in this animation with. The factor is multiplied with the original speed of the particles' main emitter and applied while playing.
    /// </summary>
    public float speedFactor = 1.0f;
    
    public float time;
    
    /// <summary>
    /// Event to send to linked animations. Usually a "apply" event is expected to be present in the linked animations. This event happens at the moment the animation finishes playing.
    /// </summary>
    public string finishEvent = "apply";
    
    private bool _isFinished;
    private string _currentEvent;
    private bool _isPlaying;
    
    /// <summary>
    /// Captured when Animate starts and written back on Stop or on normal completion.
    /// </summary>
    float _originalRate;
    float _originalSpeed;
    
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
    /// Starts the animation. Sets rate and speed of the particle refs.
    /// </summary>
    public override void Play()
    {
        _isFinished = false;
        _currentEvent = null;
        
        if (_isPlaying)
        {
            // Restores the original values before the new run reads them. Otherwise the new run
            // would save already scaled values and the factors would compound.
            Stop();
        }
        
        // Started by name so that StopCoroutine("Animate") can end it.
        StartCoroutine("Animate");
    }
    
    /// <summary>
    /// Stops the animation if it's playing. Resumes rate and speed of particle refs to original values.
    /// </summary>
    public override void Stop()
    {
        // Restores only while playing, so the saved values belong to the current run.
        if (!_isPlaying)
        {
            return;
        }
        
        StopCoroutine("Animate");
        
        _isPlaying = false;

        ParticleSystem.EmissionModule emission = particles.emission;
        ParticleSystem.MainModule main = particles.main;
        
        emission.rateOverTimeMultiplier = _originalRate;
        main.startSpeedMultiplier = _originalSpeed;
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
        _isPlaying = true;

        ParticleSystem.EmissionModule emission = particles.emission;
        ParticleSystem.MainModule main = particles.main;

        _originalRate = emission.rateOverTimeMultiplier;
        _originalSpeed = main.startSpeedMultiplier;
        
        // With a rate of 10 and a factor of 3, the rate is 30 while playing and back to 10
        // afterwards.
        emission.rateOverTimeMultiplier *= rateFactor;
        main.startSpeedMultiplier *= speedFactor;

        float t = time;
        
        // A time of zero or less restores the values on the same frame and waits no frames.
        while (t > 0.0f)
        {            
            yield return null;
            
            t -= Time.deltaTime;
        }
        
        emission.rateOverTimeMultiplier = _originalRate;
        main.startSpeedMultiplier = _originalSpeed;
        
        _currentEvent = !string.IsNullOrEmpty(finishEvent) ? finishEvent : null;
        _isFinished = true;
        _isPlaying = false;
    }
}
