using UnityEngine;

/// <summary>
/// <para>Starts playing particle systems or registered particle references and finishes as soon as all particle systems and references finished playing. This animation does not send any events.</para>
/// <para>It replaces the use of the ParticlesAnimationBase.</para>
/// </summary>
public class ParticleAnimationFinishTimer : AnimationBase
{    
    /// <summary>
    /// The particle systems to play when this animation is started.
    /// </summary>
    public ParticleSystem[] particles;
    
    /// <summary>
    /// The particle references to play when this animation is started.
    /// </summary>
    public ParticleReference[] particleReferences;
    
    /// <summary>
    /// If true the gameObject of this animation will be destroyed as soon as the animation is stopped.
    /// </summary>
    public bool destroyOnStop;
    public CreatureStackAnimationLocation moveLocation = CreatureStackAnimationLocation.Bottom;
    public Vector3 moveOffset;
    public bool moveToTarget = true;
    /// <summary>
    /// A negative value makes isFinished true right away, and the default of -1 does this. A
    /// positive value counts down in Update until it drops below zero. A value of 0 never counts
    /// down, so finishing then depends only on the particles.
    /// </summary>
    public float timerFinishEvent = -1;
    
    /// <summary>
    /// Makes sure Update calls Stop only once per Play.
    /// </summary>
    private bool isStop = false;
    private bool isPlaying = false;
    private bool hasTimerStart = false;
    private float timerStart;

    /// <summary>
    /// Always null.
    /// </summary>
    public override string currentEvent {
        get { return null;}
    }
    
    /// <summary>
    /// Drives the countdown and stops the particles itself once the animation is finished and
    /// nothing is alive.
    /// </summary>
    public void Update() {
        if (!isPlaying)
            return;

        // Only decremented while positive, so it ends just below zero.
        if (timerFinishEvent!=-1 && timerFinishEvent>0)
            timerFinishEvent-=Time.deltaTime;

        // A finished timer with particles still alive returns early, and Stop waits for a later
        // frame.
        if (isFinished && isStop==false) {
            if (particles == null && particleReferences == null){
                isStop = true;
                Stop();
            }
            
            if (particles != null)
            {
                for (int i = 0; i < particles.Length; ++i)
                {
                    if (particles[i].IsAlive())
                        return;
                }
            }
            
            if (particleReferences != null)
            {
                for (int i = 0; i < particleReferences.Length; ++i)
                {
                    if (particleReferences[i].IsAlive())
                        return;
                }
            }
            
            isStop = true;
            Stop();
        }
    }
    
    /// <summary>
    /// Returns true if all particle systems and references finished playing.
    /// </summary>
    public override bool isFinished {
        get {
            if (particles == null && particleReferences == null || timerFinishEvent<0)
                return true;
            
            if (particles != null)
            {
                for (int i = 0; i < particles.Length; ++i)
                {
                    if (particles[i].IsAlive())
                        return false;
                }
            }
            
            if (particleReferences != null)
            {
                for (int i = 0; i < particleReferences.Length; ++i)
                {
                    if (particleReferences[i].IsAlive())
                        return false;
                }
            }
            
            return true;
        }
    }
    
    /// <summary>
    /// Callback used by the animation sequence to clean up the animation once the sequence has finished playing.
    /// </summary>
    /// <param name="animationSequence">Animation sequence that has finished and wants to clean up this animation.</param>
    public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
    {
        // Stops again only after Update has already stopped. While particles still run, release
        // leaves them playing.
        if (isStop)
            Stop();
    }
    
    /// <summary>
    /// Starts the animation. Plays all particle systems and references.
    /// </summary>
    public override void Play()
    {
        // The inspector value is captured on the first Play. Later plays reset the countdown to
        // it, because Update uses up timerFinishEvent.
        if (!hasTimerStart)
        {
            timerStart = timerFinishEvent;
            hasTimerStart = true;
        }
        timerFinishEvent = timerStart;
        isStop = false;
        isPlaying = true;

        if (target != null && moveToTarget)
        {
            Transform t = transform;
            Vector3 pos = target.transform.position;
            pos.z = target.field.GetZForY(pos.y) - 5.0f;
            pos += moveOffset;
            if (target.creature != null && moveLocation == CreatureStackAnimationLocation.Top)
                pos.y += target.creature.creature.visualHeight;
            
            t.position = pos;
        }
        
        if (particles != null)
        {
            for (int i = 0; i < particles.Length; ++i)
                particles[i].Play();
        }
        
        if (particleReferences != null)
        {
            for (int i = 0; i < particleReferences.Length; ++i)
                particleReferences[i].Play();
        }
    }
    
    /// <summary>
    /// Stops the animation. Stops particle systems and references if playing.
    /// </summary>
    public override void Stop()
    {
        if (particles != null)
        {
            for (int i = 0; i < particles.Length; ++i)
                particles[i].Stop();
        }
        
        if (particleReferences != null)
        {
            for (int i = 0; i < particleReferences.Length; ++i)
                particleReferences[i].Stop();
        }
        
        if (destroyOnStop)
            GameObject.Destroy(gameObject);
    }
}
