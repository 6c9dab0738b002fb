/*
 * Lifecycle for popups. Awake preloads sprite bundles and adds a full-screen touch layer, Start
 * waits for texture, sound and subclass loading, then Activate runs AppearCoroutine. Close marks
 * the popup done and DoClose stops any appear coroutine, calls OnClose and runs
 * DisappearCoroutine. Its EndDisappear calls Destroy, which releases preloaded bundles and the
 * GameObject. Subclasses hook in through OnPreConfigure, OnConfigure, OnOpen, OnAppear and
 * OnClose, a static counter tracks existing popups, and the IAnimation members let a popup sit in
 * an animation sequence.
 */
using System.Collections;
using System.Collections.Generic;
using PPTech;
using UnityEngine;
using RalteNex;

public abstract class PopupBase : MonoBehaviour, IAnimation
{
    /// <summary>
    /// Incremented in Awake and decremented in OnDestroy, so it counts live popup objects.
    /// </summary>
    private static int _popups;
    [SerializeField]
    protected PPOpacityController opacityController;
    [SerializeField]
    protected PPSpriteBundle[] spriteBundles;

    [SerializeField]
    protected PPSprite backgroundSprite;
    protected bool isReady;
    protected string _currentEvent;
    protected AnimationSequence _animationSequence;
    protected IEnumerator _currentCoroutine;
    protected bool _isDone;

    private TouchLayerArea _touchLayerArea;
    private bool _requireTextureUnload;
    /// <summary>
    /// Holds only bundles whose preload this popup started; bundles already requested beforehand
    /// are not unloaded here.
    /// </summary>
    private List<PPSpriteBundle> _requireBundleUnload;

    public static int popupsCount { get { return _popups; } }

    public bool isVisible { get; protected set; }
    public bool isAppeared { get; protected set; }
    public PPInputLayer touchLayer { get { return _touchLayerArea.Layer; } }

    protected void CloseHandler(PPButtonBase button)
    {
        Close();
    }

    protected virtual void Awake()
    {
        _popups++;

        // The touch layer is added before OnPreConfigure, so overrides can already read
        // touchLayer.
        _touchLayerArea = gameObject.AddComponent<TouchLayerArea>();
        _touchLayerArea.FullScreen = true;
        _touchLayerArea.IgnoreOpacityConroller = true;
        OnPreConfigure();

        // Falls back to a PPSprite on this object when none is assigned.
        if (!backgroundSprite)
            backgroundSprite = GetComponent<PPSprite>();
        if (backgroundSprite && backgroundSprite.spriteBundle != null && !backgroundSprite.spriteBundle.IsPreloadRequested())
        {
            backgroundSprite.spriteBundle.Preload();
            _requireTextureUnload = true;
        }

        if (spriteBundles != null)
        {
            for (int i = 0; i < spriteBundles.Length; i++)
            {
                if (spriteBundles[i] && !spriteBundles[i].IsPreloadRequested())
                {
                    if (_requireBundleUnload == null)
                        _requireBundleUnload = new List<PPSpriteBundle>(spriteBundles.Length);
                    _requireBundleUnload.Add(spriteBundles[i]);
                    spriteBundles[i].Preload();
                }
            }
        }
    }

    protected virtual IEnumerator Start()
    {
        // The popup stays invisible until the appear animation raises its opacity.
        if (opacityController != null)
            opacityController.opacity = 0;
        OnConfigure();

        // Yields at least one frame, then waits on the texture and sound managers and
        // CheckResourceLoading, and only after that on CheckLoading.
        do
        {
            yield return null;
        }
        while (GlobalSingleton<PPTextureManager>.current.isLoading || GlobalSingleton<PPSoundManager>.current.isLoading || CheckResourceLoading());
        
        while (CheckLoading())
        {
            yield return null;
        }

        isReady = true;
        Activate();
    }

    protected virtual void Activate()
    {
        // Never starts a second appear, and never appears after Close.
        if (_currentCoroutine != null || _isDone)
            return;

        _currentCoroutine = AppearCoroutine();
        // The base AppearCoroutine shows the popup at once and returns null, so no coroutine is
        // started.
        if (_currentCoroutine != null)
            StartCoroutine(_currentCoroutine);
    }

    protected virtual bool CheckResourceLoading()
    {
        return false;
    }

    protected virtual bool CheckLoading()
    {
        return false;
    }

    protected virtual void OnDestroy()
    {
        _popups--;
    }

    public void Close(string message)
    {
        if (!string.IsNullOrEmpty(message))
            AlertPopup.Create(message);
        Close();
    }

    public virtual void Close()
    {
        // Repeated calls are ignored. _isDone also makes isFinished true from this point.
        if (_isDone)
            return;
        
        isReady = false;

        _isDone = true;
        DoClose();
    }

    protected virtual void DoClose()
    {
        if (_currentCoroutine != null)
        {
            // Closing mid-appear cancels the appear coroutine, so the two animations never run
            // together.
            StopCoroutine(_currentCoroutine);
            _currentCoroutine = null;
        }

        OnClose();
        _currentCoroutine = DisappearCoroutine();
        if (_currentCoroutine != null)
            StartCoroutine(_currentCoroutine);
    }

    protected virtual void OnPreConfigure()
    {
    }

    protected virtual void OnConfigure()
    {
    }

    protected virtual void OnOpen()
    {
    }

    protected virtual void OnAppear()
    {
    }

    protected virtual void OnClose()
    {
    }

    protected virtual IEnumerator AppearCoroutine()
    {
        BeginAppear();
        EndAppear();
        return null;
    }

    protected virtual IEnumerator DisappearCoroutine()
    {
        BeginDisappear();
        EndDisappear();
        return null;
    }

    protected void BeginAppear()
    {
        isVisible = true;
        OnOpen();
    }

    protected void EndAppear()
    {
        isAppeared = true;
        opacityController.opacity = 1;
        // Clearing the handle tells DoClose there is no appear animation left to stop.
        _currentCoroutine = null;
        OnAppear();
    }

    protected void BeginDisappear()
    {
        isAppeared = false;
        isVisible = false;
    }

    protected void EndDisappear()
    {
        opacityController.opacity = 0;
        _currentCoroutine = null;
        Destroy();
    }

    protected virtual void Destroy()
    {
        // Unloads the bundle of the PPSprite on this object and each bundle in
        // _requireBundleUnload, then destroys the GameObject.
        if (_requireTextureUnload)
        {
            var sprite = GetComponent<PPSprite>();
            if (sprite && sprite.spriteBundle != null)
                sprite.spriteBundle.RequireUnload();
        }

        if (_requireBundleUnload != null)
        {
            for (int i = 0; i < _requireBundleUnload.Count; i++)
            {
                if (_requireBundleUnload[i])
                    _requireBundleUnload[i].RequireUnload();
            }
        }

        Destroy(gameObject);
    }

    #region IAnimation
    public bool isFinished { get { return _isDone; } }
    public string currentEvent { get { return _currentEvent; } }

    void IAnimation.SetAnimationSequence(AnimationSequence animationSequence)
    {
        _animationSequence = animationSequence;
    }

    void IAnimation.SetOwner(CreatureStack stack)
    {
    }

    void IAnimation.SetTarget(FieldTile tile)
    {
    }

    /// <summary>
    /// Release from an animation sequence destroys the popup directly, skipping the disappear
    /// animation.
    /// </summary>
    void IAnimation.ReleaseAnimationSequence(AnimationSequence animationSequence)
    {
        Destroy();
    }

    void IAnimation.Play()
    {
    }

    IAnimation IAnimation.Retain() { return this; }
    RalteNex.IRefCountObject RalteNex.IRefCountObject.Retain() { return this; }
    void RalteNex.IRefCountObject.Release() { }

    void IAnimation.Stop()
    {
    }
    #endregion
}
