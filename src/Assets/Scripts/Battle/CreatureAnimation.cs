/*
 * Plays a named action on the owner creature and fires sounds at set delays from the start of that
 * action. Awake sorts the sounds by delay with nulls last and requests each sound object;
 * OnDestroy releases them. Play starts the action and plays the zero-delay sounds at once. If a
 * delayed sound remains, Play starts the PlaySounds coroutine, which walks the sorted list as time
 * passes. The retained action handle drives isFinished and currentEvent, and Stop releases it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using RalteNex;

[Serializable]
public class CreatureAnimationSoundEvent
{
    [PPSoundAlias]
    public string sound;
    public float delay;

    /// <summary>
    /// Filled in Awake from the sound alias and cleared in OnDestroy.
    /// </summary>
    [NonSerialized]
    public PPSound soundObject;
}

public class CreatureAnimation : AnimationBase
{
    [CreatureAnimation]
    public string animationName;
    public bool finishedAnimationIdle = true;
    public CreatureAnimationSoundEvent[] sounds;

    /// <summary>
    /// Index of the first sound not yet played, or -1 when none is left.
    /// </summary>
    private int _soundIndex = -1;
    private IAnimation _cookie;
    private bool _playingSounds;

    public override bool isFinished { get { return _cookie == null || _cookie.isFinished; } }
    public override string currentEvent { get { return _cookie != null ? _cookie.currentEvent : null; } }

    public override void Play()
    {
        // When finishedAnimationIdle is false, SetAction receives an extra null argument. Either
        // way, the returned handle is retained until Stop releases it.
        _cookie = !finishedAnimationIdle ? owner.creature.SetAction(animationName, null).Retain() : owner.creature.SetAction(animationName).Retain();

        if (sounds != null && sounds.Length > 0) {
            _soundIndex = -1;
            // search sound event
            for (var i = 0; i < sounds.Length; i++) {
                var item =  sounds[i];
                // Nulls are sorted to the end, so the first null ends the list.
                if (item == null)
                    break;

                // Because the list is sorted by delay, the first positive delay marks where the
                // coroutine picks up, and every sound before it plays now.
                if (item.delay > 0f) {
                    _soundIndex = i;
                    break;
                } else {
                    GlobalSingleton<PPSoundManager>.current.PlaySound(item.soundObject);
                }
            }

            if (_soundIndex >= 0)
                StartCoroutine("PlaySounds");
        }
    }

    public override void Stop()
    {
        if (_playingSounds) {
            StopCoroutine("PlaySounds");
            _playingSounds = false;
        }

        if (_cookie != null) {
            _cookie.Release();
            _cookie = null;
        }
    }

    public override void SetOwner(CreatureStack stack)
    {
        // Only stores the owner, without calling the base version.
        owner = stack;
    }

    public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
    {
        Stop();
    }

    void Awake()
    {
        if (sounds != null) {
            // resort to put the first item in the correct place
            Array.Sort(sounds, (a, b) => {
                if (a == null) { // A is zero
                    if (b == null) // B is zero
                        return 0;
                    else
                        return 1;
                } else {
                    if (b == null) // B is zero
                        return -1;
                    else
                        return a.delay < b.delay ? -1 : (a.delay > b.delay ? 1 : 0);
                }
            });

            foreach (var item in sounds) {
                if (item == null)
                    break;

                item.soundObject = GlobalSingleton<PPSoundManager>.current.RequestSound(item.sound);
            }
        }
    }

    void OnDestroy()
    {
        if (sounds != null) {
            foreach (var item in sounds) {
                if (item == null)
                    continue;

                GlobalSingleton<PPSoundManager>.current.ReleaseSound(item.soundObject);
                item.soundObject = null;
            }
        }
    }

    IEnumerator PlaySounds()
    {
        _playingSounds = true;

        var time = 0f;
        // Ends when the action finishes, even with sounds left, or when every sound has played.
        while (!_cookie.isFinished && _soundIndex >= 0) {
            yield return null;
            time += Time.deltaTime;

            var newIndex = -1;
            // Each frame plays every sound whose delay has been reached. Example: with delays 0,
            // 0.2, 0.5, the coroutine starts at index 1. At 0.25 s index 1 plays and the index
            // moves to 2. At 0.5 s index 2 plays, since a delay equal to the time counts as
            // reached, and the index becomes -1.
            for (var i = _soundIndex; i < sounds.Length; i++) {
                var item = sounds[i];
                if (item == null)
                    break;
                
                if (item.delay > time) {
                    newIndex = i;
                    break;
                } else {
                    GlobalSingleton<PPSoundManager>.current.PlaySound(item.soundObject);
                }
            }
            _soundIndex = newIndex;
        }

        _playingSounds = false;
    }
}
