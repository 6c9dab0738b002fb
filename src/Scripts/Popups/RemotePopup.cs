/*
 * Base for popups whose content comes from a load coroutine. Subclasses supply OnLoad and
 * OnFinishLoading, and Load drives OnLoad one step at a time. CheckLoading reports the popup as
 * loading until _appear is set, either because loading outlasted _appearDelay or because it
 * finished. Fast loads show content at once, while slow ones cross-fade from the waiting indicator
 * to the content. State moves from Loading to Finishing to Loaded, or to Closing when the popup is
 * closed before loading ends, which stops Load before any content is shown.
 */
using System.Collections;
using UnityEngine;
using RalteNex;

public abstract class RemotePopup : Popup
{
	const float AppearTime = 0.3f;

    public PPOpacityController contentOpacityController;
	public PPOpacityController waitingOpacityController;
	public PPButtonBase closeButton;

	private State _state;
	private bool _appear;
	protected float _appearDelay;

	//=============================================================================
	protected abstract IEnumerator OnLoad ();
    protected abstract void OnFinishLoading();

    protected RemotePopup() { }

    //=============================================================================
    protected override void OnPreConfigure()
	{
		base.OnPreConfigure ();

		_state = State.Loading;
		_appear = false;
	}

	//=============================================================================
	protected override bool CheckLoading ()
	{
		return !_appear;
	}

	//=============================================================================
	protected override void OnConfigure()
	{
		if (closeButton)
			closeButton.Tap = OnCloseTap;

		StartCoroutine (Load());
	}

	//=============================================================================
	IEnumerator Load ()
	{
		var coroutine = OnLoad ();
		if (coroutine != null)
		{
			while (coroutine.MoveNext ())
			{
				// Passes each value OnLoad yields up to Unity, so nested waits behave as if OnLoad
				// were the coroutine itself.
				yield return coroutine.Current;
				// After each step the remaining delay shrinks by unscaled time. With _appearDelay
				// 0.5, the popup stops counting as loading about half a second into a load that is
				// still running.
				if (_appearDelay <= 0 && _state == State.Loading)
					_appear = true;
				_appearDelay -= Time.unscaledDeltaTime;
			}
		}

        // Calls FinishLoading only if the subclass has not already done so.
        if (_state == State.Loading)
            FinishLoading();

		// NOTE: _state == State.Closing
		if (_state == State.Closing)
			yield break;
		_state = State.Loaded;

		// Loading ended before the delay ran out: the content is shown fully at once, and _appear
		// is set one frame later.
		if (!_appear)
		{
			contentOpacityController.opacity = 1;
			waitingOpacityController.opacity = 0;
			yield return null;
			_appear = true;
		}
		else
		{
			// Content stays just above zero opacity while the texture and sound managers finish
			// loading.
			contentOpacityController.opacity = Mathf.Epsilon;
			yield return null;

			while (GlobalSingleton<PPTextureManager>.current.isLoading || GlobalSingleton<PPSoundManager>.current.isLoading)
				yield return null;

			var t = AppearTime;
			while (t > 0)
			{
				// Cross-fade over 0.3 seconds of unscaled time: at t = 0.15 both controllers sit
				// at 0.5.
				contentOpacityController.opacity = Mathf.Max(1 - t / AppearTime, Mathf.Epsilon);
				waitingOpacityController.opacity = t / AppearTime;
				yield return null;
				t -= Time.unscaledDeltaTime;
			}
			contentOpacityController.opacity = 1;
			waitingOpacityController.opacity = 0;
		}
	}

	//=============================================================================
	protected virtual void OnCloseTap(PPButtonBase button)
	{
		Close ();
	}

    //=============================================================================
    protected void FinishLoading()
    {
        // Only a Loading state moves to Finishing; a call in any other state still runs
        // OnFinishLoading but leaves the state alone.
        if (_state == State.Loading)
            _state = State.Finishing;
        OnFinishLoading();
    }

	//=============================================================================
	protected override void OnClose()
	{
		// A popup closed after loading completed keeps the Loaded state.
		if (_state == State.Loading || _state == State.Finishing)
			_state = State.Closing;

		base.OnClose ();
	}

    //=============================================================================
    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    //=============================================================================
    enum State
	{
        Loaded,
        Finishing,
        Loading,
        Closing,
    }
}
