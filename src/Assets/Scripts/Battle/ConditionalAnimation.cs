/*
 * Forwards owner, target, sequence, play and stop calls to a wrapped animation only while a
 * subclass-defined condition holds. The wrapped animation is looked up once from
 * animationReference on first use. The condition is cached and cleared at each Play. Owner and
 * target are held back until both are known, or until a sequence or Play call flushes whichever is
 * set, and are then pushed to the wrapped animation.
 */
using UnityEngine;

public abstract class ConditionalAnimation : AnimationBase
{
    public AnimationBase animationReference;

    // private data
    private bool _animationLoaded;
    private AnimationBase _animation;
    private bool? _condition;

    // remember what data was setted
    private int _flags;

    public AnimationBase loadedAnimation { get {
        if (!_animationLoaded) {
            _animationLoaded = true;
            // The lookup runs once even if it returns null, because the loaded flag is set first.
            _animation = AnimationBase.GetAnimation(animationReference);
        }

        return _animation;
    } }

    public bool condition { get {
        // The assignment stores the result, so ResolveCondition runs only while the cache is
        // empty.
        return _condition ?? (bool)(_condition = ResolveCondition());
    } }

    public override void SetOwner(CreatureStack stack)
    {
        base.SetOwner(stack);
        if ((_flags & 0x1) == 0)
            _flags |= 0x1;

        // already sended to the other animation
        if (_flags == 0x4 && condition) {
            loadedAnimation.SetOwner(stack);
        }

        // all needed data was set
        if (_flags == 0x3) {
            // If the condition is false here, flags stay 0x3 and nothing is forwarded yet.
            if (condition) {
                _flags = 0x4;
                loadedAnimation.SetOwner(owner);
                loadedAnimation.SetTarget(target);
            }
        }
    }

    public override void SetTarget(FieldTile tile)
    {
        base.SetTarget(tile);
        if ((_flags & 0x2) == 0)
            _flags |= 0x2;

        // already sended to the other animation
        if (_flags == 0x4 && condition) {
            loadedAnimation.SetTarget(tile);
        }

        // all needed data was set
        if (_flags == 0x3) {
            if (condition) {
                _flags = 0x4;
                loadedAnimation.SetOwner(owner);
                loadedAnimation.SetTarget(target);
            }
        }
    } 

    public override void SetAnimationSequence(AnimationSequence animationSequence)
    {
        if (condition) {
            // Only the values actually set are flushed, so an owner without a target still reaches
            // the wrapped animation.
            if (_flags != 0x4) {
                // send if not going to call play
                if ((_flags & 0x1) != 0)
                    loadedAnimation.SetOwner(owner);
                
                if ((_flags & 0x2) != 0)
                    loadedAnimation.SetTarget(target);

                _flags = 0x4;
            }

            loadedAnimation.SetAnimationSequence(animationSequence);
        }
    }

    public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
    {
        if (condition)
            loadedAnimation.ReleaseAnimationSequence(animationSequence);
    }

    public override void Play()
    {
        // reset condition flag
        _condition = null;

        if (condition) {
            // flush all due animation calls
            if (_flags != 0x4) {
                // send if not going to call play
                if ((_flags & 0x1) != 0)
                    loadedAnimation.SetOwner(owner);
                
                if ((_flags & 0x2) != 0)
                    loadedAnimation.SetTarget(target);

                _flags = 0x4;
            }

            loadedAnimation.Play();
        }
    }

    public override void Stop()
    {
        if (condition)
            loadedAnimation.Stop();
    }

    public override string currentEvent { get { return condition ? loadedAnimation.currentEvent : null; } }
    /// <summary>
    /// When skipped, the animation reports finished with no current event.
    /// </summary>
    public override bool isFinished { get { return condition ? loadedAnimation.isFinished : true; } }

    protected abstract bool ResolveCondition();
}
