using UnityEngine;

/// <summary>
/// Requests a sound handle when it wakes, plays it on each Play and releases it on destroy; with no
/// event and always finished, a sequence never waits for the sound.
/// </summary>
public class SoundAnimation : AnimationBase
{
    [PPSoundAlias]
    public string sound;

    PPSound _sound;

    void Awake()
    {
        // The alias is read once here, so changing `sound` later has no effect.
        _sound = PPSoundManager.current.RequestSound(this.sound);
    }

    void OnDestroy()
    {
        PPSoundManager.current.ReleaseSound(_sound);
    }

    public override string currentEvent
    {
        get { return null; }
    }

    public override bool isFinished
    {
        get { return true; }
    }

    public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
    { }

    public override void Play()
    {
        PPSoundManager.current.PlaySound(_sound);
    }
}
