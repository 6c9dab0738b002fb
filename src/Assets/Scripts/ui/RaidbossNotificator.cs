/*
 * Polls the server about the player's clan boss battle and clan chat, and fades a tappable
 * notification in or out with one of several icons. Start makes a first request, and FixedUpdate
 * repeats it every RequestInterval seconds of fixed time. ForceUpdate sets a static flag; on the
 * next fixed step the shown items are marked as seen and the notification fades out. MakeRequest
 * sets the four _show flags, and AppearCoroutine turns them into icon opacities. OnTap stores the
 * seen markers on the player, saves, and opens the clan chat popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BravelandOnline.Core;
using LitJson;
using PPTech;
using UnityEngine;
using UnityEngine.SceneManagement;

public class RaidbossNotificator : MonoBehaviour
{
    public PPButtonBase button;
    public PPOpacityController opacityController;
    public ClansPopupChat clansPopupChatPrototype;
    [Space]
    public PPSprite iconRaid;
    public PPSprite iconMessage, iconMessageDefault, iconMessageResource;

    /// <summary>
    /// Fixed time counted since the last request; reset to zero whenever a request or forced update
    /// starts.
    /// </summary>
    private float _timer;
    /// <summary>
    /// Time of the latest boss request reported by the server; copied into the player's
    /// timeWatchingBoss once the notification is seen.
    /// </summary>
    private DateTime _requestTime;
    private long _lastPostedTextMessageId;
    private bool _showBoss;
    private bool _showMessage;
    private bool _showResource;
    private bool _showDefault;

    private const float AppearTime = 0.1f;
    private const float RequestInterval = 30;
    /// <summary>
    /// Shared by every instance, so the first instance whose FixedUpdate sees it also clears it.
    /// </summary>
    private static bool s_forceUpdate;

    //=============================================================================
    public static void ForceUpdate()
    {
        s_forceUpdate = true;
    }

    //=========================================================================
    private void Start()
    {
        s_forceUpdate = false;
        // NOTE: adjust position for main scene
        if (SceneManager.GetActiveScene().name == "main")
            transform.localPosition = new Vector3(transform.localPosition.x, -230 + 86.3f, transform.localPosition.z);

        // initiaize
        opacityController.opacity = 0;
        _timer = 0;
        _lastPostedTextMessageId = 0;
        _showBoss = false;
        _showMessage = false;
        _showResource = false;
        _showDefault = false;
        // Input stays off until AppearCoroutine finishes fading in.
        button.ShouldReceiveInput = false;
        button.Tap = OnTap;

        // make request
        StartCoroutine(MakeRequest());
    }

    //=========================================================================
    private void FixedUpdate()
    {
        // Counts up in fixed steps: with a 0.02 fixed step, 1500 steps reach the 30 second
        // interval and trigger the next request. A pending ForceUpdate skips the wait.
        if (_timer < RequestInterval && !s_forceUpdate)
        {
            _timer += Time.fixedDeltaTime;
        }
        else
        {
            if (s_forceUpdate)
            {
                s_forceUpdate = false;
                _timer = 0;
                // Marks the boss request and message shown now as seen, without saving, so the
                // next poll does not show them again.
                if (_showBoss)
                    Player.current.timeWatchingBoss = _requestTime;
                if (_showMessage)
                    Player.current.lastReadTextMessageId = _lastPostedTextMessageId;
                
                StartCoroutine(DisappearCoroutine());
            }
            else
            {
                _timer = 0;
                StartCoroutine(MakeRequest());
            }
        }
    }

    //=========================================================================
    private void OnTap(PPButtonBase b)
    {
        if (_showBoss)
            Player.current.timeWatchingBoss = _requestTime;
        if (_showMessage)
            Player.current.lastReadTextMessageId = _lastPostedTextMessageId;

        // Saves the seen markers before the chat popup opens.
        Player.current.Save(true);

        // In adventure the notification falls back to the default chat icon instead of hiding.
        if (SceneManager.GetActiveScene().name == "adventure")
        {
            _showBoss = false;
            _showMessage = false;
            _showResource = false;
            _showDefault = true;

            StartCoroutine(AppearCoroutine());
        }
        else
        {
            StartCoroutine(DisappearCoroutine());
        }

        Popup.Spawn(clansPopupChatPrototype);
    }

    //=========================================================================
    private IEnumerator MakeRequest()
    {
        // Raidboss host never gets messages
        if (Player.current.isRaidbossHost || Player.current.cache.clans.id == 0 || Player.current.cache.clans.role == ClanRole.Candidate)
            yield break;

        // Polls every frame until the request leaves the Working state; the using block disposes
        // the request afterwards.
        using (RemoteRequestSecure r = Remote.current.CheckBossBattle(Player.current.cache.clans.id))
        {
            while (r.status == RemoteRequestStatus.Working)
                yield return null;

            if (r.status == RemoteRequestStatus.Success)
            {
                // All flags are recomputed from this response, so anything not reported again is
                // dropped.
                _showBoss = false;
                _showMessage = false;
                _showResource = false;
                _showDefault = false;

                // message
                string s = r.result.String("lastRequest");
                DateTime t;
                if (DateTime.TryParse(s, out t))
                {
                    _requestTime = t;
                    // The boss icon shows only when the server's request time is later than the
                    // last one the player has seen; an unparsable date leaves the boss icon off.
                    if (Player.current.timeWatchingBoss < _requestTime)
                        _showBoss = true;
                }

                s = r.result.String("lastPostedTextMessageId");
                long lastPostedTextMessageId;

                // Chat messages are only considered in the adventure scene; elsewhere _showMessage
                // and _showDefault stay false.
                if (SceneManager.GetActiveScene().name == "adventure")
                {
                    // In adventure the plain chat icon is shown whenever there is no boss to
                    // announce.
                    _showDefault = !_showBoss;

                    if (long.TryParse(s, out lastPostedTextMessageId))
                    {
                        _lastPostedTextMessageId = lastPostedTextMessageId;
                        // An unread message replaces the default icon; message type "2" also turns
                        // on the resource icon.
                        if (Player.current.lastReadTextMessageId < _lastPostedTextMessageId)
                        {
                            _showDefault = false;
                            _showMessage = true;
                            _showResource = r.result.String("lastPostedTextMessageType") == "2";
                        }
                    }
                }

                // When nothing is to be shown, the current opacity is left unchanged.
                if (_showBoss || _showMessage || _showDefault)
                    StartCoroutine(AppearCoroutine());
            }
            else
            {
                // A failed request fades the notification out, unless the default icon is showing.
                StartCoroutine(DisappearCoroutine());
            }
        }
    }

    //=========================================================================
    private IEnumerator AppearCoroutine()
    {
        // Convert.ToSingle turns each bool into 1 or 0. Boss outranks message, which outranks
        // default: with both a boss and an unread message set, only iconRaid is visible. The
        // default icon is drawn at 0.6 opacity.
        iconMessageDefault.opacity = Convert.ToSingle(_showDefault && !_showMessage && !_showBoss) * 0.6f;
        iconMessage.opacity = Convert.ToSingle(_showMessage && !_showBoss);
        iconMessageResource.opacity = Convert.ToSingle(_showMessage && _showResource && !_showBoss);
        iconRaid.opacity = Convert.ToSingle(_showBoss);
        while (opacityController.opacity < 1)
        {
            // Each frame adds fixedDeltaTime / 0.1. With a 0.02 fixed step that is 0.2, so the
            // fade takes five frames and the final value is clamped to 1.
            opacityController.opacity += Time.fixedDeltaTime / AppearTime;
            yield return null;
        }
        opacityController.opacity = 1;

        button.ShouldReceiveInput = true;
    }

    //=========================================================================
    private IEnumerator DisappearCoroutine()
    {
        // While the default icon is shown, the notification is never faded out and input stays on.
        if (_showDefault)
            yield break;

        button.ShouldReceiveInput = false;
        while (opacityController.opacity > 0)
        {
            opacityController.opacity -= Time.fixedDeltaTime / AppearTime;
            yield return null;
        }
        opacityController.opacity = 0;
    }
}
