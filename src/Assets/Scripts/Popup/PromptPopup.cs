/*
 * Yes/no prompt popup. Create builds it from the Prefabs/PromptPopup resource, OnConfigure wraps
 * title and message to widths scaled by the background's start scale, and OnOpen starts Process,
 * which polls both buttons each frame. The first pressed button sets result, fires onResult once
 * and closes the popup a frame later; closing without a choice yields No. Callers either set
 * onResult or yield on WaitForResult.
 */
using System;
using System.Collections;
using PPTech;
using UnityEngine;
using BravelandOnline.Core;
using RalteNex;

public enum PromptPopupResult
{ 
    Unknown,
    Yes,
    No
}

public class PromptPopup : Popup
{
    public const string YesEvent = "yes";
    public const string NoEvent = "no";

    [SerializeField]
    private PPButtonBase _yesButton;
    [SerializeField]
    private PPButtonBase _noButton;
    [SerializeField]
    private PPTextMesh _titleLabel;
    [SerializeField]
    private PPTextMesh _messageLabel;
    public int messageWrap = 35;

    public string title { get; set; }
    public string message { get; set; }

    public PromptPopupResult result { get; private set; }

    public Action<PromptPopup> onResult { get; set; }

    public PPButtonBase yesButton { get { return _yesButton; } }
    public PPButtonBase noButton { get { return _noButton; } }

    /// <summary>
    /// Instantiates at the given z without Spawn, so _autoSetZ stays false and SetZ keeps this
    /// depth.
    /// </summary>
    public static PromptPopup Create(float z, string message)
    {
        var go = (GameObject)Instantiate(
                                           Resources.Load("Prefabs/PromptPopup"), 
                                           new Vector3(0, 0, z), 
                                           Quaternion.identity);

        var popup = go.GetComponent<PromptPopup>();
        popup.message = message;
        return popup;
    }

    /// <summary>
    /// Spawned with automatic depth. The start scale set here is read later by OnConfigure to size
    /// the text wrap.
    /// </summary>
    public static PromptPopup Create(string message, float startScaleX = 1, float startScaleY = 1)
    {
        var popup = (PromptPopup)Spawn(Resources.Load<PromptPopup>("Prefabs/PromptPopup"));
        var back = popup.GetComponent<PPSprite>();
        if (back != null)
        {
            back.startScale.x = startScaleX;
            back.startScale.y = startScaleY;
        }
        popup.message = message;
        return popup;
    }

    public YieldInstruction WaitForResult()
    {
        return StartCoroutine(WaitForResultCoroutine());
    }

    protected override void OnConfigure()
    {
        var back = GetComponent<PPSprite>();
        float scale = back != null ? back.startScale.x : 1f;

        // Scale 1 wraps titles at 20 and messages at 35; scale 1.5 gives 30 and 52.
        int titleWrap = (int)(scale * 20);
        int messageWrap = (int)(scale * 35);
        if (_titleLabel)
        {
            var title = PPText.WrapRich(this.title, titleWrap);
            var l = _titleLabel.GetComponent<PPTextMesh>();
            if (l)
            {
                l.text = title;
            }
            else
            {
                _titleLabel.text = title;
            }
        }
        if (_messageLabel)
        {
            var message = PPText.WrapRich(this.message, messageWrap);
            var l = _messageLabel.GetComponent<PPTextMesh>();
            if (l)
            {
                l.text = message;
            }
            else
            {
                _messageLabel.text = message;
            }
        }
    }

    protected override void OnOpen()
    {
        result = PromptPopupResult.Unknown;
        StartCoroutine("Process");
    }

    protected override void OnClose()
    {
        // Closing before any button press counts as No.
        if (result == PromptPopupResult.Unknown)
            result = PromptPopupResult.No;
        if (onResult != null)
        {
            // The callback is cleared before it runs, so it fires at most once across Process and
            // OnClose.
            Action<PromptPopup> temp = onResult;
            onResult = null;
            temp(this);
        }
        base.OnClose();
    }

    private IEnumerator Process()
    {
        while (true)
        {
            if (_yesButton.fireAction)
            {
                _currentEvent = YesEvent;
                result = PromptPopupResult.Yes;
                if (onResult != null)
                {
                    Action<PromptPopup> temp = onResult;
                    onResult = null;
                    temp(this);
                }
                break;
            }
            if (_noButton.fireAction)
            {
                _currentEvent = NoEvent;
                result = PromptPopupResult.No;
                if (onResult != null)
                {
                    Action<PromptPopup> temp = onResult;
                    onResult = null;
                    temp(this);
                }
                break;
            }
            yield return null;
        }

        // The one-frame pause keeps currentEvent readable for a frame before it is cleared and the
        // popup closes.
        yield return null;
        _currentEvent = null;
        Close();
    }

    private IEnumerator WaitForResultCoroutine()
    {
        // Ends once a result is set or the popup has been destroyed, so waiting callers are not
        // left hanging on a destroyed popup.
        while (this && result == PromptPopupResult.Unknown)
        {
            yield return null;
        }
    }
}
