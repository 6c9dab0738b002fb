/*
 * Shows a label with the damage or healing a stack might receive. SetDamage picks the color and
 * sprites, formats a number or range and sizes the plate by the text length. Clear, Show and
 * Activate each change one condition. The plate is opaque only when there is a value to show,
 * Show(true) was called and it is active; otherwise its opacity is 0. _state records whether a
 * value was requested through MarkAsRequired and whether one was set.
 */
using BravelandOnline;
using UnityEngine;

// Индикатор, показывающий потенциальный урон.
[SelectionBase]
public class CreatureDamageIndicator : MonoBehaviour
{
    public PPTextMesh value;
    public Transform icon;
    public PPSprite fade;
    public PPOpacityController opacityController;
    public PPSprite iconSprite;

    /// <summary>
    /// Chosen by text length: up to 5 characters uses the first entry, up to 7 the second, and
    /// anything longer the last.
    /// </summary>
    private static readonly Config[] configs = new[]
    {
        new Config { chars = 5, iconPos = -29f, fadeScale = 0.8f },
        new Config { chars = 7, iconPos = -38f, fadeScale = 1f },
        new Config { iconPos = -46f, fadeScale = 1.25f }
    };


    private bool _visible;
    private bool _shouldShow;

    // 0 - initial
    // 1 - required
    // 2 - complete
    private int _state;
    private bool _active = true;

    public bool isSet { get { return _state == 2; } }
    public bool isRequired { get { return _state > 0; } }

    public void MarkAsRequired()
    {
        _state = 1;
    }

    public bool SetDamage(int min, int max, bool professionBonus, bool isHealing = false)
    {
        // Counts as set even when max is 0 or less and nothing is shown.
        _state = 2;

        if (isHealing)
        {
            value.color = CommonUI.current.positiveColor;
            iconSprite.Play("hels");
            fade.Play("plashka_uron_big");
        }
        else if (professionBonus)
        {
            value.color = CommonUI.current.negativeColor;
            iconSprite.Play("plashka_uron_skull_big");
            fade.Play("plashka_uron_big");
        }
        else
        {
            value.color = Color.black;
            iconSprite.Play("plashka_uron_skull");
            fade.Play("plashka_uron");
        }

        if (max <= 0)
        {
            _shouldShow = false;
            opacityController.opacity = _shouldShow && _visible && _active ? 1f : 0f;
            return false;
        }

        // For min 12 and max 345 the text is "12-345", 6 characters, which picks the second entry:
        // icon at -38 and fade scale 1.
        var text = min == max ? min.ToString() : min + "-" + max;
        var length = text.Length;
        var i = 0;
        // The last entry has chars 0, so the loop never stops on it; for longer text i reaches
        // configs.Length, and the clamp below brings it back to the last entry.
        for (; i < configs.Length; i++)
        {
            if (length <= configs[i].chars)
            {
                break;
            }
        }
        i = Mathf.Clamp(i, 0, configs.Length - 1);
        fade.scale = new Vector2(configs[i].fadeScale, 1f);
        icon.transform.localPosition = new Vector3(configs[i].iconPos, 0f);
        value.text = text;
        _shouldShow = true;
        opacityController.opacity = _shouldShow && _visible && _active ? 1f : 0f;
        return true;
    }

    public void Clear()
    {
        // _visible is left unchanged, so the Show setting still applies after the next SetDamage.
        _state = 0;
        _shouldShow = false;
        _active = true;
        opacityController.opacity = _shouldShow && _visible && _active ? 1f : 0f;
    }

    public void Show(bool show)
    {
        _visible = show;
        opacityController.opacity = _shouldShow && _visible && _active ? 1f : 0f;
    }

    public void Activate(bool activate)
    {
        _active = activate;
        opacityController.opacity = _shouldShow && _visible && _active ? 1f : 0f;
    }

    private struct Config
    {
        public int chars;
        public float iconPos;
        public float fadeScale;
    }
}
