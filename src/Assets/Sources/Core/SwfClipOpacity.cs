/*
 * Drives an SwfClip's tint alpha from its own opacity combined with the value reported by an
 * opacity controller. Before Start, changes only store values. Start registers with the controller
 * and applies the first combined alpha, and later changes on either side recompute it.
 */
using UnityEngine;
using FTRuntime;

[RequireComponent (typeof(SwfClip))]
public class SwfClipOpacity : MonoBehaviour, IPPOpacityControllable, IPPOpaque
{
    public PPOpacityController opacityController;

    public float opacity
    {
        get
        {
            return _opacity;
        }
        set
        {
            // Values are clamped to 0..1; before Start they are only stored, and Start applies
            // them.
            _opacity = Mathf.Clamp01(value);
            if(!_started)
            {
                return;
            }
            RecalculateOpacity();
        }
    }

    private bool _started;
    private SwfClip _clip;
    private float _opacity = 1f;
    private float _parentOpacity = 1f;
    private float _effectiveOpacity = 1f;

    void Start ()
    {
        // A repeated call returns here instead of registering with the controller a second time.
        if(_started)
        {
            return;
        }
        _started = true;
        _clip = GetComponent<SwfClip>();
        if(opacityController)
        {
            opacityController.Register(this);
        }
        RecalculateOpacity();
    }

    void OnDestroy()
    {
        if(opacityController)
        {
            opacityController.Unregister(this);
        }
    }

    void RecalculateOpacity ()
    {
        _effectiveOpacity = PPUtilities.Mul01(_parentOpacity, _opacity);
        if(_clip != null)
        {
            // Only the alpha changes; the tint's RGB is kept.
            var color = _clip.tint;
            color.a = _effectiveOpacity;
            _clip.tint = color;
        }
    }

    void IPPOpacityControllable.ControllerOpacityChanged(float value)
    {
        _parentOpacity = value;
        if(_started)
        {
            RecalculateOpacity();
        }
    }
}
