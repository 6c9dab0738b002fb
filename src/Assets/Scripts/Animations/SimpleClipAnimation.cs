/*
 * Plays a named clip from a CreatureSwf on a SwfClipController and tracks it through a
 * ClipAnimation handle, forwarding that handle's isFinished and currentEvent. With no handle, it
 * reports finished with no event. Stop releases the handle, then either starts stopAnimationName
 * and takes a new handle or clears the clip. OnDestroy releases any handle still held.
 */
using UnityEngine;

using FTRuntime;

public class SimpleClipAnimation : AnimationBase
{
    public SwfClipController clip;

    public string creatureSwf;
    [CreatureAnimation]
    public string animationName;

    public SwfClipController.PlayModes animationPlayMode;

    public bool changeAnimationOnStop;
    [CreatureAnimation]
    public string stopAnimationName;

    public int fps;


    ClipAnimation _cookie;

    //--------------------------------------------------------------//

    public override bool isFinished { get { return _cookie == null || _cookie.isFinished; } }
    public override string currentEvent { get { return _cookie != null ? _cookie.currentEvent : null; } }

    //--------------------------------------------------------------//

    public override void Play()
    {
        // If the clip is already playing, nothing is set up and any earlier handle is kept.
        if (clip.isPlaying) { return; }

        CreatureSwf swf = CreatureSwf.Find(creatureSwf);
        var info = swf ? swf.FindClipAsset(animationName) : null;
        if (info != null)
        {
            clip.clip.clip = info.asset;
            // Playback rate is the ratio of fps to the clip's frame rate, so fps 48 on a 24 fps
            // clip plays at 2; an fps of 0 or less keeps 1.
            clip.rateScale = fps > 0 ? fps / clip.clip.frameRate : 1.0f;
            clip.loopMode = info.loopMode;
            clip.playMode= animationPlayMode;
            clip.Play(true);
        }

        // A handle is acquired even when the named clip was not found, so progress reflects
        // whatever the controller is already doing.
        _cookie = ClipAnimation.Acquire(clip);
    }

    public override void Stop()
    {
        if (_cookie != null)
        {
            _cookie.Release();
            _cookie = null;
        }

        if (changeAnimationOnStop)
        {
            CreatureSwf swf = CreatureSwf.Find(creatureSwf);
            var info = swf ? swf.FindClipAsset(stopAnimationName) : null;
            if (info != null)
            {
                clip.clip.clip = info.asset;
                clip.rateScale = fps > 0 ? fps / clip.clip.frameRate : 1.0f;
                clip.loopMode = info.loopMode;
                clip.Play(true);
            }

            // After Stop with a stop animation, isFinished and currentEvent follow the stop clip's
            // new handle.
            _cookie = ClipAnimation.Acquire(clip);
        }
        else
        {
            clip.clip.clip = null;
        }
    }

    public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
    {
        this.Stop();
        // The controller is stopped after Stop, so a stop animation started there is also halted.
        clip.Stop(true);
    }

    void OnDestroy()
    {
        if (_cookie != null)
        {
            _cookie.Release();
            _cookie = null;
        }
    }
}
