/*
 * Ties a uGUI canvas into the opacity controller chain. The CanvasGroup alpha is the serialized
 * opacity combined with the parent value, and the canvas stops taking input at zero. Start ensures
 * the shared event system exists and points the canvas at the camera found for this object.
 */
using UnityEngine;
using RalteNex;

[RequireComponent(typeof(Canvas))]
[RequireComponent(typeof(CanvasGroup))]
[RequireComponent(typeof(UGuiGraphicRaycaster))]
public class UGuiCanvasSupport : MonoBehaviour, IPPOpaque, IPPOpacityControllable
{
    private CanvasGroup _canvasGroup;
    [SerializeField]
    float _opacity = 1f;
    float _effectiveOpacity = 1f;
    float _parentOpacity = 1f;

    /// <summary>
    /// Fetched lazily, so the opacity setter works even before Start.
    /// </summary>
    CanvasGroup canvasGroup
    {
        get
        {
            if(_canvasGroup)
            {
                return _canvasGroup;
            }
            return _canvasGroup = gameObject.GetComponent<CanvasGroup>();
        }
    }

    public float opacity
    {
        get
        {
            return _opacity;
        }
        set
        {
            value = Mathf.Clamp01(value);
            // An unchanged value skips the recompute.
            if (value == _opacity)
            {
                return;
            }
            _opacity = value;
            RecalculateOpacity();
        }
    }

    void Start()
    {
        GlobalSingletonBehaviour<UGuiEventSystem>.Initialize();
        GetComponent<Canvas>().worldCamera = PPGraphicsCore.FindCameraFor(this.gameObject);
        // Parent CanvasGroups are ignored, so alpha comes from the controller chain and not also
        // from uGUI nesting.
        canvasGroup.ignoreParentGroups = true;
        RecalculateOpacity();
    }

    void RecalculateOpacity()
    {
        _effectiveOpacity = PPUtilities.Mul01(_parentOpacity, _opacity);
        this.canvasGroup.alpha = this._effectiveOpacity;
        // A fully transparent canvas no longer accepts interaction.
        this.canvasGroup.interactable = this._effectiveOpacity > 0f;
    }

    void IPPOpacityControllable.ControllerOpacityChanged(float value)
    {
        _parentOpacity = value;
        RecalculateOpacity();
    }
}
