/*
 * Runs a clan chat popup. It loads the full message list once, after the texture manager finishes
 * loading, then polls the server in an endless loop whose delay backs off on failure. Each
 * response is merged into one sorted list of message views, and one message type is dispatched to
 * one view type. Typed text is posted with a client-side send-rate limit. The upper buttons open
 * sub-popups whose completion forces an early poll. OnConfigure must run first: it fills _timeouts
 * and the shared timestamp window that both coroutines index into, and it starts
 * LoadMessagesCoroutine, which in turn starts the polling loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using JetBrains.Annotations;

using LitJson;

using UnityEngine;
using UnityEngine.UI;

using RalteNex;

using BravelandOnline;
using BravelandOnline.Core;

public class ClansPopupChat : Popup
{
	public PPSpriteButton closeButton;
	public GameObject upperButtons;
	public PPSpriteButton chatButton;
	public PPSpriteButton resourcesButton;
	public PPSpriteButton duelsButton;
	public PPSpriteButton raidbossButton;
	public PPTextMesh timeToAskResource;
	public PPOpacityController raidbossButtonIconsOpacity;
	public PPSprite raidbossCooldownIcon;
	public PPOpacityController resourcesButtonIconRes;
	public PPSprite resourcesButtonIconClock;
	public PPSprite chatButtonIcon;
	public PPSprite refreshIcon;
	public PPTextMesh onlineStatusLabel;
	public CanvasGroup messagesPanel;
	public ScrollRect scrollRect;
	public GameObject inputArea;
	public InputField inputField;
	public Image inputBackground;
	public RectTransform messagesContainer;
	public ClansPopupChatMessage messagePrototype;
	public ClansPopupChatMessageNotify messageNotifyPrototype;
	public ClansPopupChatMessageResources resourcesMessagePrototype;
	public ClansPopupChatMessageCreature creatureMessagePrototype;
	public ClansPopupChatMessageDuel duelMessagePrototype;
	public ClansPopupChatMessageRaidboss raidbossMessagePrototype;
	public ClansAskResourcesPopup askResourcesPopupPrototype;
	public DuelStartPopup duelStartPopupPrototype;
	public RaidbossBattleStartPopup raidbossBattleStartPopupPrototype;
	public BossSelectionPopup bossSelectionPopupPrototype;
	public Color errorFlashColor;
	public PPSpriteBundle[] preloadSpriteBundles;
	/// <summary>
	/// True while the input area is shown; the chat button opens the input when false and submits
	/// when true.
	/// </summary>
	private bool _chatOpen;
	/// <summary>
	/// Set for the whole of SendMessageCoroutine; it blocks re-entry into Submit and stops an outer
	/// click from closing the input mid-send.
	/// </summary>
	private bool _submitting;
	private const int MaxMessageLength = 140;
	/// <summary>
	/// Highest message id seen so far; it is the cursor passed to GetClanMessages and
	/// PostClanMessage, so the server only returns newer messages.
	/// </summary>
	private long _maxId;
	/// <summary>
	/// Poll delays in seconds from the clan cache, indexed by _timeoutIndex; the index grows by one
	/// per failed poll, is clamped to the last entry, and resets to 0 on success.
	/// </summary>
	private float[] _timeouts;
	/// <summary>
	/// Static so the send history survives across popup instances. Index 0 is the newest send time
	/// and the last index is the oldest of the last perPeriod sends; a zero entry counts as an
	/// empty slot.
	/// </summary>
	private static float[] s_messageTimestamps;
	private int _timeoutIndex;
	/// <summary>
	/// Seconds waited since the last poll; compared against _timeouts[_timeoutIndex].
	/// </summary>
	private float _timeout;
	private Color _flashOriginalColor;
	/// <summary>
	/// Kept so a new error flash can stop the one still running instead of both writing the
	/// background colour.
	/// </summary>
	[CanBeNull]
	private IEnumerator _flashCoroutine;
	/// <summary>
	/// Kept sorted by chatMessagesComparer, and each view's sibling index in messagesContainer
	/// equals its list index, so list order is display order.
	/// </summary>
	private readonly List<ClansPopupChatMessageBase> _messages = new List<ClansPopupChatMessageBase>();
	private float _messagesPeriod;

	/// <summary>
	/// Fired whenever _maxId advances, with the current player.
	/// </summary>
	public static Event<Player> s_onReadMessages = new Event<Player>();

	private Player player { get { return Player.current; } }

	/// <summary>
	/// Ends the poll wait early; set by sub-popup completion and by returning from application
	/// pause.
	/// </summary>
	private bool _forceUpdate;
	private bool _canStartRaidbossBattle;
	private bool _canConnectRaidbossBattle;
	/// <summary>
	/// Set from each server response; raidboss taps refuse to open anything while it is null.
	/// </summary>
	private JObject _bossSelectionConfig;
	private bool _canAskResoruces;
	private bool _isLoaded;

	public void OnInputFieldEnd()
	{
	}

	public void OnOuterClick()
	{
		// Closing here would hide the input while its request is still pending, so outer clicks
		// are ignored until the send finishes.
		if(_submitting)
		{
			return;
		}

		CloseChat();
	}

	/// <summary>
	/// Checks the loading.
	/// true - is loading.
	/// false - is ready!
	/// </summary>
	/// <returns><c>true</c>, if loading was checked, <c>false</c> otherwise.</returns>
	protected override bool CheckLoading()
	{
		// The base Popup treats true as still loading, so the popup counts as ready only once the
		// first message load has finished.
		return !_isLoaded;
	}

	protected override void OnPreConfigure()
	{
		_isLoaded = false;
	}

	protected override void OnConfigure()
	{
		// Every tap handler below is replaced on each configure rather than added, so
		// reconfiguring does not stack handlers.
		RaidbossNotificator.ForceUpdate();
		if (preloadSpriteBundles != null && preloadSpriteBundles.Length > 0)
		{
			for (int i = preloadSpriteBundles.Length - 1; i >= 0; --i)
			{
				if (preloadSpriteBundles[i] == null)
					continue;
				preloadSpriteBundles[i].Preload();
			}
		}
		chatButton.Tap = OnChatTap;
		closeButton.Tap = CloseHandler;
		resourcesButton.Tap = OnResoucesTap;
		duelsButton.Tap = OnDuelTap;
		raidbossButton.Tap = OnRaidbossTap;
		// save flash background color
		_flashOriginalColor = inputBackground.color;

		ClansCache clansCache = player.cache.clans;

		_timeouts = clansCache.chatTimeouts;

		_messagesPeriod = clansCache.chatMessagesPeriod;

		int perPeriod = clansCache.chatMessagesPerPeriod;

		// Array.Resize keeps the existing prefix. Shrinking drops the oldest send times; growing
		// appends zeros, which the rate check in SendMessageCoroutine treats as unused slots.
		if(s_messageTimestamps == null)
		{
			s_messageTimestamps = new float[perPeriod];
		}
		else if(s_messageTimestamps.Length != perPeriod)
		{
			Array.Resize(ref s_messageTimestamps, perPeriod);
		}

		// Переходы в другие окна чата.
		PPButtonBase[] buttons = upperButtons.GetComponentsInChildren<PPButtonBase>();
		// Each upper button's ObjectReference carries a Popup prototype; tapping it closes this
		// popup and spawns that one.
		for(int i = 0; i < buttons.Length; ++i)
		{
			buttons[i].Tap = delegate(PPButtonBase b)
			{
				Close();
				Spawn(b.ObjectReference.GetComponent<Popup>());
			};
		}

		// The button state and capability flags are reset to permissive defaults until the first
		// server response overwrites them in ImportMessages.
		resourcesButtonIconClock.opacity = 0.0f;
		resourcesButtonIconRes.opacity = 1.0f;
		timeToAskResource.text = string.Empty;
		raidbossButtonIconsOpacity.opacity = 1.0f;
		raidbossCooldownIcon.opacity = 0.0f;
		_canStartRaidbossBattle = true;
		_canAskResoruces = true;
		_canConnectRaidbossBattle = true;
		_bossSelectionConfig = null;
		// The online count starts at 1; ImportMessages also clamps the server's count to at least
		// 1.
		onlineStatusLabel.text = 1.ToString();
		StartCoroutine(LoadMessagesCoroutine());
	}

	private IEnumerator LoadMessagesCoroutine()
	{
		_isLoaded = false;
		LoadingPopup loading = LoadingPopup.Create(Localization.GetMessage("ClansPopupClan.GettingClan"), 0.5f, 1.0f);

		// Waits for pending texture loads before the first request.
		while (GlobalSingleton<PPTextureManager>.current.isLoading) {
			yield return null;
		}

		// call and wait server
		using(RemoteRequestSecure r = Remote.current.GetClanMessages(0))
		{
			while(r.status == RemoteRequestStatus.Working)
			{
				yield return null;
			}
			if(r.status == RemoteRequestStatus.Success)
			{				
				loading.Close();
				_timeoutIndex = 0;
				ImportMessages(r.result);
				// This raises _maxId to the cached highest id if that is larger than anything just
				// imported, so the next poll starts from there.
				ReadMessage(player.cache.clans.maxIdMessages);
			}
			else
			{
				if(r.error.code == "invalid_version")
				{
					loading.Close();
					Close();
					CommonUI.current.MakeInvalidVersionPopup(Localization.GetMessage("ClansPopupClan.UpdateForAccess"), null);
					yield break;
				}

				if(r.error.code == "maintenance_warning")
				{
					loading.Close();
					Close();
					// The maintenance text includes the access time only when the error's extra
					// data carries an accessTime; -1 stands for a missing value.
					if ((r.error.extra == null) || (r.error.extra.Int("accessTime", -1) == -1))
					{
						AlertPopup.Create(Localization.GetMessage("Duels2Popup.Maintenance"));
					}
					else
					{
						AlertPopup.Create(String.Format(Localization.GetMessage("Duels2Popup.UpdateInProgress"), r.error.extra.Int("accessTime")));
					}
					yield break;
				}
				
				loading.Close();

				if(r.error.CheckOffline())
				{
					AlertPopup.Create(Localization.GetMessage("UnitRefill.NoConnection"));
					Close();
					yield break;
				}
				// Any other error still falls through to mark loading done and start polling, just
				// with the next longer delay.
				_timeoutIndex = Mathf.Min(_timeouts.Length - 1, _timeoutIndex + 1);
			}
			_timeout = 0.0f;
		}
		_isLoaded = true;
		StartCoroutine(RefreshMessagesCoroutine());
		float time = 0.0f;
		// Cross-fades over 0.5 s: at time 0.25, t is 0.5, so the refresh icon and the messages
		// panel are both at half opacity.
		while(time < 0.5f)
		{
			float t = time / 0.5f;
			refreshIcon.opacity = 1.0f - t;
			messagesPanel.alpha = t;
			yield return null;
			time += Time.deltaTime;
		}
		// The refresh icon is destroyed rather than hidden once the fade ends.
		Destroy(refreshIcon.gameObject);
		messagesPanel.alpha = 1.0f;
	}

	private IEnumerator RefreshMessagesCoroutine()
	{
		while(true)
		{
			// Example with _timeouts {2, 4, 8}: after two failed polls the index is 2, so the loop
			// waits 8 s; a success drops the wait back to 2 s. A forced update skips the wait
			// entirely.
			while(_timeout < _timeouts[_timeoutIndex] && !_forceUpdate)
			{
				yield return null;
				_timeout += Time.deltaTime;
			}
			bool forced = _forceUpdate;
			_forceUpdate = false;

			// Ids of resource, duel, raidboss and creature messages are sent along so the server
			// can return their changed state. The list is null when there are none.
			List<long> resMessagesIds = GetAllExtraMessageIds();

			using(RemoteRequestSecure r = Remote.current.GetClanMessages(_maxId, resMessagesIds))
			{
				while(r.status == RemoteRequestStatus.Working)
				{
					yield return null;
				}
				if(r.status == RemoteRequestStatus.Success)
				{
					_timeoutIndex = 0;
					ImportMessages(r.result);
				}
				else if(!forced)
				{
					_timeoutIndex = Mathf.Min(_timeouts.Length - 1, _timeoutIndex + 1);
				}
			}
			_timeout = 0.0f;
		}
	}

	private IEnumerator SendMessageCoroutine(string text)
	{
		_submitting = true;
		chatButton.ShouldReceiveInput = false;
		inputField.interactable = false;
		chatButtonIcon.Play("chat_button_refresh");
		chatButtonIcon.GetComponent<Rotation>().enabled = true;

		// The last slot holds the oldest of the last perPeriod sends. If it is younger than the
		// period, the send waits out the rest. Example: with 3 sends per 10 s, where the oldest
		// was at 100 s and now is 104 s, timeLeft is 4 and the wait is 6 s.
		if(_messagesPeriod > 0.0f && s_messageTimestamps[s_messageTimestamps.Length - 1] > 0.0f)
		{
			float timeLeft = Time.realtimeSinceStartup - s_messageTimestamps[s_messageTimestamps.Length - 1];
			if(timeLeft < _messagesPeriod)
			{
				yield return new WaitForSeconds(_messagesPeriod - timeLeft);
			}
		}

		// The window shifts one slot toward the end, dropping the oldest entry, and the current
		// time goes into slot 0. This happens before the request, so failed sends also count
		// toward the limit.
		for(int i = s_messageTimestamps.Length - 2; i >= 0; --i)
		{
			s_messageTimestamps[i+1] = s_messageTimestamps[i];
		}

		s_messageTimestamps[0] = Time.realtimeSinceStartup;

		bool close = false;

		// Posting with _maxId lets the response carry every message newer than the cursor,
		// including the one just sent, so ImportMessages can show it without a separate poll.
		using(RemoteRequestSecure r = Remote.current.PostClanMessage(text, _maxId))
		{
			while(r.status == RemoteRequestStatus.Working)
			{
				yield return null;
			}
			if(r.status == RemoteRequestStatus.Success)
			{
				// The input is cleared and closed only on success; on failure the text stays for
				// another try and the background flashes.
				close = true;
				ImportMessages(r.result);
				_timeoutIndex = 0;
			}
			else
			{
				if(_flashCoroutine != null)
				{
					StopCoroutine(_flashCoroutine);
				}
				// The enumerator is stored before it starts, so a later failure can stop this
				// exact run.
				StartCoroutine(_flashCoroutine = FlashCoroutine());
			}
			_timeout = 0.0f;
		}
		inputField.interactable = true;
		chatButton.ShouldReceiveInput = true;
		chatButtonIcon.Play("chat_button_send");
		chatButtonIcon.GetComponent<Rotation>().enabled = false;
		chatButtonIcon.transform.localRotation = Quaternion.identity;
		if(close)
		{
			inputField.text = string.Empty;
			CloseChat();
		}
		_submitting = false;
	}

	private IEnumerator FlashCoroutine()
	{
		// Two cycles of roughly 0.3 s toward errorFlashColor and 0.3 s back, about 1.2 s in total;
		// each step is the frame delta, so the number of frames depends on frame rate.
		for(int i = 0; i < 2; ++i)
		{
			for(float t = 0.0f; t < 1.0f; t += Time.deltaTime / 0.3f)
			{
				inputBackground.color = Color.Lerp(_flashOriginalColor, errorFlashColor, t);
				yield return null;
			}
			
			for(float t = 0.0f; t < 1.0f; t += Time.deltaTime / 0.3f)
			{
				inputBackground.color = Color.Lerp(errorFlashColor, _flashOriginalColor, t);
				yield return null;
			}
		}
		// Snaps to the exact original colour, since the last lerp step stops short of t = 1.
		inputBackground.color = _flashOriginalColor;
		_flashCoroutine = null;
	}

	private void ImportMessages(JObject result)
	{
		// The server's "now" is used as the reference time for every message and for Refresh,
		// falling back to the local UTC clock.
		DateTime timeNow = result.DateTimeUtc("now", DateTime.UtcNow);
		// Each capability flag keeps its previous value when the response omits its key.
		_canAskResoruces = result.ContainsKey("canAskResources")
			? result.Bool("canAskResources")
			: _canAskResoruces;
		_canConnectRaidbossBattle = result.ContainsKey("canConnectRaidbossBattle")
			? result.Bool("canConnectRaidbossBattle")
			: _canConnectRaidbossBattle;
		_canStartRaidbossBattle = result.ContainsKey("canStartRaidbossBattle")
			? result.Bool("canStartRaidbossBattle")
			: _canStartRaidbossBattle;
		onlineStatusLabel.text = Mathf.Max(1, result.Int("onlinePlayers", 1)).ToString();
		_bossSelectionConfig = result.Object("bossSelectionConfig");
			
		int timeToAskRes = result.Int("timeToAskResource", -1);
		if (!_canAskResoruces)
		{
			resourcesButtonIconClock.opacity = 1.0f;
			resourcesButtonIconRes.opacity = 0.0f;
			// Values below 60, including the -1 default, show as 60. Values below an hour get 60
			// added, so 150 becomes 210. Larger values go through MakeTime instead.
			if (timeToAskRes < 60)
			{
				timeToAskResource.text = Utilities.MakeTimeOneComponent(60);
			}
			else if (timeToAskRes < 3600)
			{
				timeToAskResource.text = Utilities.MakeTimeOneComponent(timeToAskRes + 60);
			}
			else
			{
				timeToAskResource.text = Utilities.MakeTime(timeToAskRes);
			}
		}
		else
		{
			resourcesButtonIconClock.opacity = 0.0f;
			resourcesButtonIconRes.opacity = 1.0f;
			timeToAskResource.text = string.Empty;
		}

		if (!_canStartRaidbossBattle)
		{
			raidbossButtonIconsOpacity.opacity = 0.0f;
			raidbossCooldownIcon.opacity = 1.0f;
		}
		else
		{
			raidbossButtonIconsOpacity.opacity = 1.0f;
			raidbossCooldownIcon.opacity = 0.0f;
		}

		JArray messages = result.Array("messages");
		if(messages != null && messages.Count > 0)
		{
			for(int i = 0; i < messages.Count; ++i)
			{
				JValue m = messages[i];
				long messageId = m.Long("id");
				// Entries without a positive id are skipped, since the id is both the sort key and
				// the lookup key.
				if (messageId <= 0)
				{
					continue;
				}

				int type = m.Int("type", 0);
				// Type 0 is plain text and type 1 is forced to system style. Only type 0 advances
				// lastReadTextMessageId; entries with an empty body are dropped.
				if (type == 0 || type == 1)
				{
					if (type == 0 && messageId > player.lastReadTextMessageId)
					{
						player.lastReadTextMessageId = messageId;
					}
					string author = m.String("author") ?? string.Empty;
					string body = m.String("body") ?? string.Empty;
					bool system = m.Bool("system") || type == 1;
					int role = m.Int("role");
					if (string.IsNullOrEmpty(body))
					{
						continue;
					}
					DateTime timestampUtc = m.DateTimeUtc("timestamp", timeNow);

					MessageData obj = new MessageData {
						messageType = type,
						messageId = messageId,
						self = author == player.cache.name
					};

					AddMessage(messageId, author, body, timestampUtc, system, role, obj);
				}
				else if ( type == 2 )
				{
					// Type 2 advances lastReadTextMessageId like plain text. Type 5 below has the
					// same fields but does not.
					if (messageId > player.lastReadTextMessageId)
					{
						player.lastReadTextMessageId = messageId;
					}
					string author = m.String("author") ?? string.Empty;
					string resource = m.String("resourceId") ?? string.Empty;
					int totalResCount = m.Int("totalAmount", 0);
					int resCount = m.Int("currentAmount", 0); 
					bool self = m.Bool("isSelf"); 
					bool maxDonated = m.Bool("maxDonated");
					bool isVisible = m.Bool("isVisible", true);
					DateTime timestampUtc = m.DateTimeUtc("timestamp", timeNow);
					DateTime expireTime = m.DateTimeUtc("expireTime", timeNow);

					MessageData obj = new MessageData {
						messageType = type,
						messageId = messageId,
						self = self
					};

					AddResourcesMessage(messageId, author, timestampUtc, expireTime, timeNow, resource, resCount, totalResCount, self, isVisible, maxDonated, obj);
				}
				else if ( type == 3 )
				{
					string author = m.String("author") ?? string.Empty;
					string enemy = m.String("enemy") ?? string.Empty;
					int authorRank = m.Int("authorRank", -1);
					DateTime timestampUtc = m.DateTimeUtc("timestamp", timeNow);

					bool self = m.Bool("isSelf");
					bool isOver = m.Bool("isOver");
					bool win = m.Bool("win");
					bool isVisible = m.Bool("isVisible", true);

					MessageData obj = new MessageData {
						messageType = type,
						messageId = messageId,
						self = self
					};

					AddDuelMessage(messageId, author, authorRank, enemy, win, self, isVisible, isOver, timestampUtc, obj);
				}
				else if (type == 4)
				{
					string author = m.String("author") ?? string.Empty;
					string enemy = m.String("enemy") ?? string.Empty;
					// Convert.ToInt32 returns 0 for a null string and throws on non-numeric text,
					// so a missing level becomes 0.
					int bossLvl = Convert.ToInt32(m.String("level"));
					DateTime timestampUtc = m.DateTimeUtc("timestamp", timeNow);
					bool self = m.Bool("isSelf");
					bool isOver = m.Bool("isOver");
					bool win = m.Bool("win");
					bool battleStart = m.Bool("battleStart");
					bool isVisible = m.Bool("isVisible", true);
					JArray army = m.Array("army");

					MessageData obj = new MessageData {
						messageType = type,
						messageId = messageId,
						self = self
					};

					// With an army list, the view gets the full data. Without one, an over battle
					// keeps the author and result, and a battle-start message from someone else is
					// shown as not won and not over. Any other case is shown without author, enemy
					// or raw data.
					if (army != null)
					{
						string[] stringArmy = new string[army.Count];
						for (int armyCount = 0; armyCount < army.Count; armyCount++)
						{
							stringArmy[armyCount] = army[armyCount].String();
						}
						AddRaidbossMessage(
							messageId, author, bossLvl, enemy, win, self, isVisible, isOver, timestampUtc,
							_canConnectRaidbossBattle, stringArmy,
							m, obj
						);
					}
					else
					{
						if (isOver)
						{
							AddRaidbossMessage(
								messageId, author, bossLvl, enemy, win, self, isVisible, isOver, timestampUtc,
								_canConnectRaidbossBattle, null,
								m, obj
							);
						}
						else if (battleStart && !self)
						{
							AddRaidbossMessage(
								messageId, author, bossLvl, enemy, false, self, isVisible, false, timestampUtc,
								_canConnectRaidbossBattle, null,
								m, obj
							);
						}
						else
						{
							AddRaidbossMessage(
								messageId, null, bossLvl, null, false, false, isVisible, false, timestampUtc,
								_canConnectRaidbossBattle, null,
								null, obj
							);
						}
					}
				}
				else if( type == 5)
				{
					string author = m.String("author") ?? string.Empty;
					string resource = m.String("resourceId") ?? string.Empty;
					int totalResCount = m.Int("totalAmount", 0);
					int resCount = m.Int("currentAmount", 0); 
					bool self = m.Bool("isSelf"); 
					bool maxDonated = m.Bool("maxDonated");
					bool isVisible = m.Bool("isVisible", true);
					DateTime timestampUtc = m.DateTimeUtc("timestamp", timeNow);
					DateTime expireTime = m.DateTimeUtc("expireTime", timeNow);

					MessageData obj = new MessageData {
						messageType = type,
						messageId = messageId,
						self = self
					};

					AddCreatureMessage(messageId, author, timestampUtc, expireTime, timeNow, resource, resCount, totalResCount, self, isVisible, maxDonated, obj);
				}
				else if( type == 6)
				{
					string author = m.String("author") ?? string.Empty;
					string body = m.String("body") ?? string.Empty;
					if (string.IsNullOrEmpty(body))
					{
						continue;
					}

					DateTime timestampUtc = m.DateTimeUtc("timestamp", timeNow);

					MessageData obj = new MessageData {
						messageType = type,
						messageId = messageId,
						self = author == player.cache.name
					};

					AddNotifyCreatureMessage(messageId, author, body, timestampUtc, obj);
				}
			}
		}

		// Every view, old or new, is refreshed against the same server time after the merge.
		for(int i = 0; i < _messages.Count; ++i)
		{
			_messages[i].Refresh(timeNow);
		}
	}

	private void AddRaidbossMessage(long messageId, string author, int authorLevel, string enemy, bool isWin, bool isSelf, bool isVisible, bool isOver,
		DateTime timestampUtc, bool canConnect, string[] army, JValue m,
		MessageData extraData
	)
	{
		// A found index means a view for this id and sort group already exists. Otherwise, the
		// complement of the result is the insertion point that keeps _messages sorted.
		int res = Utilities.BinarySearchFirst(
			_messages,
			extraData,
			new BinarySearchComparer<ClansPopupChatMessageBase, MessageData>(chatMessagesComparer)
		);

		if (res < 0)
		{
			ClansPopupChatMessageRaidboss ms = Instantiate(raidbossMessagePrototype);
			ms.Configure(messageId, author, authorLevel, enemy, isWin, isSelf, isOver, timestampUtc, canConnect, army, m, extraData.messageType, _bossSelectionConfig);
			// When the view finishes an action, OnResourcesMessageComplete forces an early poll so
			// the change shows up quickly.
			ms.OnComplete = OnResourcesMessageComplete;
			ms.gameObject.SetActive(isVisible);
			Transform t = ms.transform;
			t.SetParent(messagesContainer, false);
			int index = ~res;
			_messages.Insert(index, ms);
			t.SetSiblingIndex(index);

			// Does the same _maxId, cache and event update that ReadMessage does for the other
			// message types.
			if (messageId > _maxId)
			{
				_maxId = messageId;
				if(player.cache.clans.maxIdMessages < _maxId)
				{
					player.cache.clans.maxIdMessages = _maxId;
				}

				if(player.cache.clans.lastIdMessages < _maxId)
				{
					player.cache.clans.lastIdMessages = _maxId;
					SaveManager.current.SaveCache(player);
				}
			}

			s_onReadMessages.Fire(player);
		}
		else
		{
			// Existing raidboss, duel, resource and creature views are reconfigured on every
			// import, because the server resends their changing state for the ids listed by
			// GetAllExtraMessageIds. The cast relies on the id found belonging to a view of this
			// same type.
			ClansPopupChatMessageRaidboss message = (ClansPopupChatMessageRaidboss)_messages[res];

			if(message != null)
			{
				message.Configure(messageId, author, authorLevel, enemy, isWin, isSelf, isOver, timestampUtc, canConnect, army, m, extraData.messageType, _bossSelectionConfig);
				message.gameObject.SetActive(isVisible);
			}
		}
	}

	private void AddDuelMessage(long messageId, string author, int authorRank, string enemy, bool isWin, bool isSelf, bool isVisible, bool isOver,
		DateTime timestampUtc, MessageData extraData
	)
	{
		int res = Utilities.BinarySearchFirst(
			_messages,
			extraData,
			new BinarySearchComparer<ClansPopupChatMessageBase, MessageData>(chatMessagesComparer)
		);

		if (res < 0)
		{
			ClansPopupChatMessageDuel ms = Instantiate(duelMessagePrototype);
			ms.Configure(messageId, author, authorRank, enemy, isWin, isSelf, isOver, timestampUtc, extraData.messageType, extraData.self);
			ms.OnComplete = OnResourcesMessageComplete;
			ms.gameObject.SetActive(isVisible);
			Transform t = ms.transform;
			t.SetParent(messagesContainer, false);
			int index = ~res;
			_messages.Insert(index, ms);
			t.SetSiblingIndex(index);

			ReadMessage(messageId);
		}
		else
		{
			ClansPopupChatMessageDuel message = (ClansPopupChatMessageDuel)_messages[res];

			if(message != null)
			{
				message.Configure(messageId, author, authorRank, enemy, isWin, isSelf, isOver, timestampUtc, extraData.messageType, extraData.self);
				message.gameObject.SetActive(isVisible);
			}
		}
	}

	/// <summary>
	/// Only advances, never lowers. lastIdMessages triggers a cache save only when it grows, and
	/// the event fires only when _maxId itself moves.
	/// </summary>
	private void ReadMessage(long messageId)
	{
		if (messageId > _maxId)
        {
			_maxId = messageId;

			if(player.cache.clans.maxIdMessages < _maxId)
			{
				player.cache.clans.maxIdMessages = _maxId;
			}

			if(player.cache.clans.lastIdMessages < _maxId)
			{
				player.cache.clans.lastIdMessages = _maxId;
				SaveManager.current.SaveCache(player);
			}

			s_onReadMessages.Fire(player);
		}
	}

	private void AddResourcesMessage(
		long messageId, string author, DateTime timestampUtc, DateTime expireTime, DateTime timeNow,
		string resource, int resCount, int totalResCount, bool self, bool isVisible, bool maxDonated, MessageData extraData
	)
	{
		int res = Utilities.BinarySearchFirst(
			_messages,
			extraData,
			new BinarySearchComparer<ClansPopupChatMessageBase, MessageData>(chatMessagesComparer)
		);

		if (res < 0)
		{
			ClansPopupChatMessageResources ms = Instantiate(resourcesMessagePrototype);
			ms.Configure(messageId, author, resource, resCount, totalResCount, timestampUtc, expireTime, timeNow, self, maxDonated, extraData.messageType);
			ms.OnComplete = OnResourcesMessageComplete;
			ms.gameObject.SetActive(isVisible);
			Transform t = ms.transform;
			t.SetParent(messagesContainer, false);
			int index = ~res;
			_messages.Insert(index, ms);
			t.SetSiblingIndex(index);

			ReadMessage(messageId);
		}
		else
		{
			ClansPopupChatMessageResources message = (ClansPopupChatMessageResources)_messages[res];

			if(message != null)
			{
				message.Configure(messageId, author, resource, resCount, totalResCount, timestampUtc, expireTime, timeNow, self, maxDonated, extraData.messageType);
				message.gameObject.SetActive(isVisible);
			}
		}
	}

	private void AddCreatureMessage(
		long messageId, string author, DateTime timestampUtc, DateTime expireTime, DateTime timeNow,
		string resource, int resCount, int totalResCount, bool self, bool isVisible, bool maxDonated, MessageData extraData
	)
	{
		int res = Utilities.BinarySearchFirst(
			_messages,
			extraData,
			new BinarySearchComparer<ClansPopupChatMessageBase, MessageData>(chatMessagesComparer)
		);

		if (res < 0)
		{
			ClansPopupChatMessageCreature ms = Instantiate(creatureMessagePrototype);
			ms.Configure(messageId, author, resource, resCount, totalResCount, timestampUtc, expireTime, timeNow, self, maxDonated, extraData.messageType);
			ms.OnComplete = OnResourcesMessageComplete;
			ms.gameObject.SetActive(isVisible);
			Transform t = ms.transform;
			t.SetParent(messagesContainer, false);
			int index = ~res;
			_messages.Insert(index, ms);
			t.SetSiblingIndex(index);

			ReadMessage(messageId);
		}
		else
		{
			ClansPopupChatMessageCreature message = (ClansPopupChatMessageCreature)_messages[res];

			if(message != null)
			{
				message.Configure(messageId, author, resource, resCount, totalResCount, timestampUtc, expireTime, timeNow, self, maxDonated, extraData.messageType);
				message.gameObject.SetActive(isVisible);
			}
		}
	}

	private void AddMessage(long messageId, string author, string body, DateTime timestampUtc, bool system, int role, MessageData extraData)
	{
		int res = Utilities.BinarySearchFirst(
			_messages,
			extraData,
			new BinarySearchComparer<ClansPopupChatMessageBase, MessageData>(chatMessagesComparer)
		);

		// Text and notify views are created once and never reconfigured, since their content does
		// not change after posting.
		if (res < 0)
		{
			ClansPopupChatMessage ms = Instantiate(messagePrototype);
			ms.Configure(messageId, author, body, timestampUtc, system, role, extraData.messageType, extraData.self);
			Transform t = ms.transform;
			t.SetParent(messagesContainer, false);
			int index = ~res;
			_messages.Insert(index, ms);
			t.SetSiblingIndex(index);

			ReadMessage(messageId);
		}
	}

	private void AddNotifyCreatureMessage(long messageId, string author, string body, DateTime timestampUtc, MessageData extraData)
	{
		int res = Utilities.BinarySearchFirst(
			_messages,
			extraData,
			new BinarySearchComparer<ClansPopupChatMessageBase, MessageData>(chatMessagesComparer)
		);

		if (res < 0)
		{
			ClansPopupChatMessageNotify ms = Instantiate(messageNotifyPrototype);
			ms.Configure(messageId, author, body, timestampUtc, extraData.messageType, extraData.self);
			Transform t = ms.transform;
			t.SetParent(messagesContainer, false);
			int index = ~res;
			_messages.Insert(index, ms);
			t.SetSiblingIndex(index);

			ReadMessage(messageId);
		}
	}

	/// <summary>
	/// Only message kinds whose server state can change are collected; plain text and notify views
	/// are excluded.
	/// </summary>
	private List<long> GetAllExtraMessageIds()
	{
		List<long> resMessagesIds = null;
		if (_messages != null && _messages.Count > 0)
        {
            foreach (ClansPopupChatMessageBase message in _messages)
            {
                if (message as ClansPopupChatMessageResources != null
					|| message as ClansPopupChatMessageDuel != null
					|| message as ClansPopupChatMessageRaidboss != null
					|| message as ClansPopupChatMessageCreature != null
				) {
                    if (resMessagesIds == null)
                    {
                        resMessagesIds = new List<long>();
                    }

                    resMessagesIds.Add(message.id);
                }
            }
		}
		// Returns null rather than an empty list when nothing matched.
		return resMessagesIds;
	}

	private void OnDuelTap(PPButtonBase obj)
	{
		PromptPopup prompt = PromptPopup.Create(Localization.GetMessage("ClansPopupChat.LeadershipLower"), 1.0f, 1.0f);
		// The duel start popup is spawned only after the player confirms the prompt, and it opens
		// with its leadership-trim elements hidden.
		prompt.onResult = delegate(PromptPopup p) {
			if (p.result == PromptPopupResult.Yes) {
				DuelStartPopup popup = (DuelStartPopup)Spawn(duelStartPopupPrototype);
				popup.trimLeadershipObject.gameObject.SetActive(false);
				popup.trimLeadershipCommentObject.gameObject.SetActive(false);
				popup.onStart = delegate(){
					var matching = new DuelsMatching(true, null, 0L, false, null, true);
					PvpMatchingPopup.Create(matching);
				};
			}
		};
	}

	private void OnRaidbossTap(PPButtonBase obj)
	{
		if (_bossSelectionConfig != null)
		{
			
			// Depending on _canStartRaidbossBattle, the tap opens either the boss selection popup
			// or the battle start popup, and both get the current selection config.
			if (_canStartRaidbossBattle)
			{
				BossSelectionPopup popup = (BossSelectionPopup)Spawn(bossSelectionPopupPrototype);
				popup.OnComplete = OnResourcesMessageComplete;
				popup.Refresh(_bossSelectionConfig);
			}
			else
			{
				RaidbossBattleStartPopup popup = (RaidbossBattleStartPopup)Spawn(raidbossBattleStartPopupPrototype);
				popup.selectionConfig = _bossSelectionConfig;
				popup.OnComplete = OnResourcesMessageComplete;
			}
		}
		else
		{
			AlertPopup.Create(Localization.GetMessage("RaidbossBattleStartPopup.CantStartBattle"));
		}
	}

	private void OnResoucesTap(PPButtonBase obj)
	{
		ClansAskResourcesPopup popup = (ClansAskResourcesPopup)Spawn(askResourcesPopupPrototype);
		// The ask popup receives the current cursor so its request is tied to the newest message
		// shown.
		popup.fromMessageId = _maxId;
		popup.OnComplete = OnResourcesMessageComplete;
	}

	private void OnResourcesMessageComplete()
	{
		// Both fields are set: the flag breaks the wait loop, and setting _timeout to the current
		// threshold also satisfies the time check. The loop resets _timeout to 0 after the poll.
		_forceUpdate = true;
		_timeout = _timeouts[_timeoutIndex];
	}

	private void OnChatTap(PPButtonBase obj)
	{
		if(!_chatOpen)
		{
			OpenChat();
		}
		else
		{
			Submit();
		}
	}

	private void Submit()
	{
		if(_submitting)
		{
			return;
		}

		// Whitespace-only input is ignored. There is no length check at this point.
		string message = (inputField.text ?? string.Empty).Trim();
		if(message != string.Empty)
		{
			StartCoroutine(SendMessageCoroutine(message));
		}
	}

	private void OpenChat()
	{
		if(_chatOpen)
		{
			return;
		}

		chatButtonIcon.Play("chat_button_send");
		chatButtonIcon.GetComponent<Rotation>().enabled = false;
		chatButtonIcon.transform.localRotation = Quaternion.identity;
		inputArea.SetActive(true);
		inputField.ActivateInputField();
		inputField.Select();

		// A normalized position of 1 is the top of the list, where the highest ids sit. Scrolling
		// stays disabled while the input is open.
		scrollRect.verticalNormalizedPosition = 1.0f;
		scrollRect.enabled = false;

		_submitting = false;

		_chatOpen = true;
	}

	private void CloseChat()
	{
		if(!_chatOpen)
		{
			return;
		}

		inputArea.SetActive(false);
		scrollRect.enabled = true;
		chatButtonIcon.Play("chat_button_open");
		chatButtonIcon.GetComponent<Rotation>().enabled = false;
		chatButtonIcon.transform.localRotation = Quaternion.identity;

		_chatOpen = false;
	}

	private void OnApplicationPause(bool pause)
	{
		// On resume from pause, the next frame of the poll loop fetches immediately instead of
		// waiting out the delay.
		if (!pause)
		{
			_forceUpdate = true;
		}
	}

	/// <summary>
	/// Own resource and creature requests (type 2 or 5 with self set) get key 0 and all other
	/// messages get key 1, so own requests always sort first. Within a group, the ids are compared
	/// in reverse, giving descending order. Example: for stored ids [9, 7, 4], target 8 compares as
	/// after 9 and before 7, so it is inserted at index 1.
	/// </summary>
	private int chatMessagesComparer(ClansPopupChatMessageBase messageBase, MessageData messageData) {
		int neadSortingBase = (messageBase.messageType == 2 || messageBase.messageType == 5) && messageBase.self == true ? 0 : 1;
		int neadSortingData = (messageData.messageType == 2 || messageData.messageType == 5) && messageData.self == true ? 0 : 1;
		int firstComparer = neadSortingBase - neadSortingData;

		if (firstComparer != 0)
		{
			return firstComparer;
		}
		
		return messageData.messageId.CompareTo(messageBase.id);
	}
}
