using UnityEngine;
using System.Collections;

/// <summary>
/// <para>Stops playing particle systems or registered particle references. It waits ending the emission of the particle systems and references until all particles died.</para>
/// <para>The animation finishes playing as soon as all particle systems and references finished playing.</para>
/// </summary>
public class ParticleStopAnimation : AnimationBase
{
    /// <summary>
    /// The particle systems to stop when this animation is started.
    /// </summary>
    public ParticleSystem[] particles;
    
    /// <summary>
    /// The particle references to stop when this animation is started.
    /// </summary>
    public ParticleReference[] particleReferences;
    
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
    /// Starts the animation. 
    /// </summary>
    public override void Play()
    {
        _isFinished = false;
        _currentEvent = null;
        
        if (_isPlaying)
        {
            Stop();
        }
        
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
        // Unlike the other particle animations, both arrays must be non-null here.
        _isPlaying = true;
        
        // Stops emission only. Particles already emitted live on and are waited for below.
        for (int i = particles.Length - 1; i >= 0; --i)
        {
            particles[i].Stop();
        }
        
        for (int i = particleReferences.Length - 1; i>= 0; --i)
        {
            particleReferences[i].Stop();
        }
        
        // Polls once per frame until no system and no reference is alive. References are checked
        // only when every system is dead.
        while (true)
        {
            bool alive = false;
            
            for (int i = particles.Length - 1; i >= 0; --i)
            {
                if (particles[i].IsAlive())
                {
                    alive = true;
                    break;
                }
            }
            
            if (!alive)
            {
                for (int i = particleReferences.Length - 1; i>= 0; --i)
                {
                    if (particleReferences[i].IsAlive())
                    {
                        alive = true;
                        break;
                    }
                }
            }
            
            if (!alive)
                break;

            yield return null;
        }
        
        // An empty finishEvent is reported as null.
        _currentEvent = !string.IsNullOrEmpty(finishEvent) ? finishEvent : null;
        _isFinished = true;
        _isPlaying = false;
    }
}
