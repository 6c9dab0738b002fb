/*
 * Plays the object's Animation while copying the animated animatedScale field into the PPSprite
 * scale each frame. Playback starts or stops as an opacity controller reports the sprite shown or
 * hidden. Hiding stops the tracked coroutine and the animation and restores the scale captured in
 * Start.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(PPSprite))]
[RequireComponent(typeof(Animation))]
public class SpriteBounce : MonoBehaviour, IPPOpacityControllable
{
    [HideInInspector]
    public Vector2 animatedScale;

    private PPSprite _sprite;
    private IEnumerator _animation;

    private Vector2 _scale;
    private Vector2 _originalScale;

    /// <summary>
    /// Null until the first callback, so the first opacity report always acts.
    /// </summary>
    private bool? _state;

    void Start()
    {
        _sprite = GetComponent<PPSprite>();
        _scale = _originalScale = _sprite.scale;

        if(_sprite.opacityController)
        {
            _sprite.opacityController.Register(this);
        }
    }

    public void StartAnimate()
    {
        // The coroutine started here is not stored in _animation.
        StartCoroutine(AnimateCoroutine());
    }

    IEnumerator AnimateCoroutine()
    {
        var animation = this.GetComponent<Animation>();
        animation.Play();
        // Two-way sync: a new animatedScale is pushed to the sprite; otherwise a sprite scale
        // changed elsewhere is copied back, so the next animated change is compared against it.
        while(animation.isPlaying)
        {
            if(animatedScale != _scale)
            {
                _sprite.scale = _scale = animatedScale;
            }
            else
            if(_sprite.scale != _scale)
            {
                animatedScale = _scale = _sprite.scale;
            }
            yield return null;
        }
        _animation = null;
    }

    void OnDestroy()
    {
        if(_sprite && _sprite.opacityController)
        {
            _sprite.opacityController.Unregister(this);
        }
    }

    void IPPOpacityControllable.ControllerOpacityChanged(float value)
    {
        bool state = value > 0;
        if(_state == state)
        {
            return;
        }
        _state = state;

        if(state)
        {
            // Starts only when no tracked run exists and the object is active, because Unity
            // cannot start a coroutine on an inactive object.
            if(_animation == null && this && gameObject.activeInHierarchy)
            {
                _sprite.scale = _originalScale;
                StartCoroutine(_animation = AnimateCoroutine());
            }
        }
        else
        if (_animation != null)
        {
            StopCoroutine(_animation);
            _animation = null;
            GetComponent<Animation>().Stop();
            _sprite.scale = _originalScale;
        }
    }
}
