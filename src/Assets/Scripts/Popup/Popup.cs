/*
 * Base for animated popups stacked in depth that share one dimming fader behind the topmost popup.
 * On appearing, a popup fades and scales in, SetZ places it relative to the previously opened
 * popup, and AddFade registers it. On closing, RemoveFade unregisters it before the
 * shrink-and-fade disappear animation. Static lists hold the open popup transforms in opening
 * order plus scratch buffers reused by SetZ, so every popup shares this state. A tap outside the
 * background sprite can cancel the popup, but only once the appear animation and two further
 * seconds have passed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PPTech;
using UnityEngine;
using RalteNex;

public abstract class Popup : PopupBase
{
    private const float FadeOpacity = 0.625f;
    public const float ZStep = 5;

    /// <summary>
    /// Open popup transforms in opening order. The last live entry is the topmost and decides where
    /// the fader sits.
    /// </summary>
    private static List<Transform> _transforms = new List<Transform>(3);
    private static List<TouchLayerArea> _utilityLayer = new List<TouchLayerArea>();
    private static List<Transform> _utilityTransform = new List<Transform>();
    private static Transform _fadeTransform;
    private static AnimatedFader _fade;
    
    [NonSerialized]
    protected bool _autoSetZ;
    [NonSerialized]
    protected Renderer _backgroundRenderer;
    [NonSerialized]
    private bool _extraTimePassed;

    /// <summary>
    /// Clones get _autoSetZ, so SetZ chooses their depth from the stack instead of keeping the
    /// spawn position.
    /// </summary>
    public static T Spawn<T>(T prototype) where T : Popup
    {
        var clone = (T)UnityEngine.Object.Instantiate(prototype, Vector3.zero, Quaternion.identity);
        clone._autoSetZ = true;
        clone.gameObject.SetActive(true);
        return clone;
    }

    /// <summary>
    /// The fader sits 0.01 further along z than the given popup and copies its layer so the same
    /// camera draws it. Destroyed entries are pruned before the new transform is pushed.
    /// </summary>
    public static void AddFade(Transform t)
    {
        if (_fade == null)
        {
            _fade = AnimatedFader.Create(t.position.z + 0.01f);
            _fade.Show(FadeOpacity);
            _fadeTransform = _fade.transform;
        }
        else
        {
            _fadeTransform.position = new Vector3(0, 0, t.position.z + 0.01f);
        }

        _fade.gameObject.layer = t.gameObject.layer;
        _fade.UpdateCamera();

        for (int i = _transforms.Count - 1; i >= 0; i--)
        {
            if (!_transforms[i])
                _transforms.RemoveAt(i);
        }

        _transforms.Add(t);
    }

    /// <summary>
    /// Drops the transform and any destroyed entries. The fader is hidden when nothing is left;
    /// otherwise it is moved, or recreated, behind the new last entry.
    /// </summary>
    public static void RemoveFade(Transform t)
    {
        for (int i = _transforms.Count - 1; i >= 0; i--)
        {
            Transform transform = _transforms[i];
            if (transform == null || transform == t)
            {
                _transforms.RemoveAt(i);
            }
        }
        
        if (_transforms.Count == 0)
        {
            if (_fadeTransform != null)
            {
                _fade.Hide();
                _fade = null;
                _fadeTransform = null;
            }
        }
        else
        {
            float z = _transforms[_transforms.Count - 1].position.z + 0.01f;
            if (_fade == null)
            {
                _fade = AnimatedFader.Create(z);
                _fade.Show(FadeOpacity);
                _fadeTransform = _fade.transform;
            }
            else
            {
                _fadeTransform.position = new Vector3(0, 0, z);
            }
            
            _fade.gameObject.layer = t.gameObject.layer;
            _fade.UpdateCamera();    
        }        
    }

    protected override void Awake()
    {
        base.Awake();
        
        // Outer-tap cancelling is wired only when a background sprite exists to define the inside.
        if (backgroundSprite)
            touchLayer.CancelCheckDelegate = OnOuterClickCheck;
    }

    /// <summary>
    /// Returning true means the tap counts as outside. Z is copied from the bounds so only x and y
    /// are tested, and the result stays false until _extraTimePassed is set.
    /// </summary>
    private bool OnOuterClickCheck(Vector3 pos)
    {
        if (!backgroundSprite)
            return false;
        if (!_backgroundRenderer)
            _backgroundRenderer = backgroundSprite.GetComponent<Renderer>();
        if (!_backgroundRenderer)
            return false;
        
        if (!_extraTimePassed)
            return false;

        var bounds = _backgroundRenderer.bounds;
        pos.z = bounds.center.z;
        return !bounds.Contains(pos);
    }

    protected override void DoClose()
    {
        // Close can arrive after the object was destroyed. This check keeps RemoveFade and the
        // coroutine start off a dead object.
        if (!this || !transform)
            return;

        RemoveFade(transform);
        
        base.DoClose();
    }

    protected override IEnumerator AppearCoroutine()
    {
        _extraTimePassed = false;
        var startOpacity = Mathf.Epsilon;
        yield return null;
        
        BeginAppear();
        opacityController.opacity = startOpacity;
        
        var tr = transform;
        var targetScale = tr.localScale;
        var startScale = new Vector3(0.7f * targetScale.x, 0.7f * targetScale.y, targetScale.z);
        tr.localScale = startScale;

        GC.Collect();

        int counter = 0;
        do
        {
            yield return null;
        }
        while (Utilities.WaitFps(ref counter));

        // SetZ runs before AddFade so it compares against the previous top entry rather than this
        // popup. The fader is then placed behind the new depth.
        SetZ(tr);
        AddFade(tr);

        // Unscaled time drives the 0.3 s grow from 70% scale and the fade-in, independent of the
        // game's time scale.
        var time = Time.unscaledDeltaTime;
        while (time < 0.3f)
        {
            float t = time / 0.3f;
            opacityController.opacity = Mathf.Lerp(startOpacity, 1, t);
            float x = Easings.easeInOutQuad(startScale.x, targetScale.x, t);
            float y = Easings.easeInOutQuad(startScale.y, targetScale.y, t);
            tr.localScale = new Vector3(x, y, targetScale.z);
            yield return null;
            time += Time.unscaledDeltaTime;
        }

        tr.localScale = targetScale;

        EndAppear();

        // Outer-tap cancel unlocks two seconds after the appear animation ends.
        yield return new WaitForSeconds(2f);
        _extraTimePassed = true;
    }

    /// <summary>
    /// An auto-placed popup goes ZStep below the z of the last live stacked popup, capped at 20: a
    /// top at 10 gives 5 and an empty stack gives 20, then child touch layers take the new z. For a
    /// manually placed popup, the last live other popup, if its z is equal or lower, is instead
    /// moved to exactly ZStep below this one: this at 10 and the other at 8 give d = 3, moving it
    /// to 5 and updating its touch layer.
    /// </summary>
    protected void SetZ(Transform tr)
    {
        if (_autoSetZ)
        {
            float z = 20f;
            for (int i = _transforms.Count - 1; i >= 0; i--)
            {
                Transform transform = _transforms[i];
                if (!transform)
                    continue;
                
                float tragetZ = transform.position.z - ZStep;
                if (tragetZ < z)
                    z = tragetZ;
                // Only the last live entry is considered; the break ends the scan after it.
                break;
            }

            var p = tr.position;
            p.z = z;
            tr.position = p;
            GetComponentsInChildren(_utilityLayer);
            for (int i = 0; i < _utilityLayer.Count; i++)
            {
                GlobalSingleton<PPInputManager>.current.UpdateLayer(_utilityLayer[i].Layer, _utilityLayer[i].transform.position.z);
            }
            _utilityLayer.Clear();
        }
        else
        {
            float z = tr.position.z;
            float maxZ = 0f;
            _utilityTransform.Clear();
            for (int i = _transforms.Count - 1; i >= 0; i--)
            {
                Transform transform = _transforms[i];
                if (!transform || transform == tr)
                    continue;
                float targetZ = transform.position.z;
                if (Mathf.Approximately(targetZ, z) || targetZ < z)
                {
                    if (_utilityTransform.Count == 0)
                        maxZ = targetZ;
                    else
                        maxZ = Mathf.Max(targetZ, maxZ);
                    _utilityTransform.Add(transform);
                }
                // Again there is a single candidate: the first live entry other than tr ends the
                // scan whether or not it qualifies.
                break;
            }
            if (_utilityTransform.Count > 0)
            {
                var d = ZStep - (z - maxZ);
                if (d > 0f)
                {
                    for (int i = 0; i < _utilityTransform.Count; i++)
                    {
                        var p = _utilityTransform[i].transform.position;
                        p.z -= d;
                        _utilityTransform[i].transform.position = p;
                        var layer = _utilityTransform[i].GetComponent<TouchLayerArea>();
                        if (layer)
                            GlobalSingleton<PPInputManager>.current.UpdateLayer(layer.Layer, p.z);
                    }
                }
            }
            _utilityTransform.Clear();
        }
    }

    protected override IEnumerator DisappearCoroutine()
    {
        // A popup closed before it became visible skips the animation but still runs the
        // OnBeforeEndDisappear hook and EndDisappear, which destroys it.
        if (!isVisible)
        {
            BeginDisappear();
            var e = OnBeforeEndDisappear();
            if (e != null)
            {
                while (e.MoveNext())
                {
                    yield return e.Current;
                }
            }
            EndDisappear();
            yield break;
        }
        BeginDisappear();

        var tr = transform;
        var startScale = tr.localScale;

        var endScale = new Vector3(0.3f * startScale.x, 0.3f * startScale.y, startScale.z);
        tr.localScale = startScale;

        // Shrinks to 30% and fades out over 0.22 s of unscaled time.
        var time = 0f;
        while (time < 0.22f)
        {
            var t = time / 0.22f;
            opacityController.opacity = Mathf.Lerp(1, 0, t);
            float x = Easings.easeInOutQuad(startScale.x, endScale.x, t);
            float y = Easings.easeInOutQuad(startScale.y, endScale.y, t);
            tr.localScale = new Vector3(x, y, startScale.z);
            yield return null;
            time += Time.unscaledDeltaTime;
        }

        // The subclass hook is stepped inline, so its yields delay destruction until it finishes.
        var c = OnBeforeEndDisappear();
        if (c != null)
        {
            while (c.MoveNext())
            {
                yield return c.Current;
            }
        }
        EndDisappear();
    }

    /// <summary>
    /// Returning null means no extra wait before destruction.
    /// </summary>
    protected virtual IEnumerator OnBeforeEndDisappear()
    {
        return null;
    }    
}
