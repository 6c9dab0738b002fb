/*
 * Draws a health bar by cropping the right side of the top sprite in proportion to the missing
 * health.
 */
using UnityEngine;

public class CreatureHealthBar : MonoBehaviour
{
    public PPCroppedSprite top;
    public PPCroppedSprite bottom;
    public PPOpacityController opacity;

    private float _value;
    private bool _isStarted;

    /// <summary>
    /// Clamped to 0..1, and only stored until Start runs; with width 80 and value 0.25, the crop is
    /// 60 pixels.
    /// </summary>
    public float value
    {
        get { return _value; }
        set
        {
            value = Mathf.Clamp01(value);
            if (value == _value)
            {
                return;
            }
            _value = value;
            if (_isStarted == false)
            {
                return;
            }
            top.crop.right = Mathf.FloorToInt(top.width * (1f - _value));
            top.UpdateCrop();
        }
    }

    public void Start()
    {
        // Repeated calls return at once; the first call applies any value stored earlier.
        if (_isStarted)
        {
            return;
        }
        _isStarted = true;
        top.Start();
        top.crop.right = Mathf.FloorToInt(top.width * (1f - _value));
        top.UpdateCrop();
    }
}
