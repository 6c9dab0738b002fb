/*
 * Plays a named animation on a PPSprite and forwards isFinished and currentEvent from the
 * SpriteAnimation handle it acquires. With no handle, it reports finished with no event. Stop and
 * OnDestroy switch to stopAnimationName if that is enabled, then release the handle.
 */
using UnityEngine;

public class SimpleSpriteAnimation : AnimationBase
{
    public PPSprite sprite;
    [PPSpriteProperty("@sprite")]
    public string animationName;

    public bool changeAnimationOnStop;
    [PPSpriteProperty("@sprite")]
    public string stopAnimationName;

    public float fps;

    SpriteAnimation _cookie;


    //--------------------------------------------------------------//

    public override bool isFinished { get { return _cookie == null || _cookie.isFinished; } }
    public override string currentEvent { get { return _cookie != null ? _cookie.currentEvent : null; } }


    //--------------------------------------------------------------//

    public override void Play()
    {
        // If the sprite rejects the name, no handle is taken, so the animation reads as finished
        // right away.
        if (!sprite.Play(animationName))
        {
            return;
        }

        // A positive fps overrides the sprite's rate; 0 or less leaves it unchanged.
        if (fps > 0) { sprite.Fps(fps); }

        _cookie = SpriteAnimation.Acquire(sprite);
    }

    public override void Stop()
    {
        if (_cookie != null)
        {
            // The stop animation is started only while a handle is held, so a Stop without an
            // earlier successful Play changes nothing.
            if (changeAnimationOnStop)
            {
                sprite.Play(stopAnimationName);
            }

            _cookie.Release();
            _cookie = null;
        }
    }

    public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
    {
        this.Stop();
    }

    void OnDestroy()
    {
        if (_cookie != null)
        {
            if (changeAnimationOnStop)
            {
                sprite.Play(stopAnimationName);
            }

            _cookie.Release();
            _cookie = null;
        }
    }
}
