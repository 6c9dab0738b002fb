/*
 * Shows a four-tab leaderboard (rating, army strength, stars, prestige), eight entries per page.
 * The data comes from one ladder request, and the results are stored in static lists shared by
 * every instance of the popup. Request reuses those lists for up to 900 seconds, as long as the
 * rating and the global/local scope have not changed. Each tab tap sets the button states, resets
 * the page and starts ConfigureCoroutine. That coroutine waits for the completion flags set by
 * Request or OnRequest, fills the text columns through ConfigurePage and then fades the content
 * in. The _locking flag makes tab and row taps return early while a load or a child popup is
 * active.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using BravelandOnline.Core;
using RalteNex;
using LitJson;

namespace BravelandOnline
{
	public class DuelsTopPopup : Popup 
	{
		/// <summary>
		/// Width limit passed to Utilities.ScaleTextWidth for each name and clan line.
		/// </summary>
		private const int MaxSizeWidthNameClan = 230;
		/// <summary>
		/// Lifetime in seconds of cached ladder data, checked in Request.
		/// </summary>
		private const double TimeLastRequestExpires = 900d;
		/// <summary>
		/// Fallback for s_maxCount when the server sends no positive maxCount; AddYourselftoTop
		/// trims every list to s_maxCount.
		/// </summary>
		private const int MaxCountTopPlayersDefault = 500;
		/// <summary>
		/// Below this player level the arena button shows an alert instead of opening the arena
		/// popup.
		/// </summary>
		private const int OnlineArenaOpenLevel = 14;

		private static List<PlayerInfo> s_topPlayers = new List<PlayerInfo>();
		private static List<PlayerInfo> s_topArmies = new List<PlayerInfo>();
		private static List<PlayerInfo> s_topStars = new List<PlayerInfo>();
		private static List<PlayerInfo> s_topPrestige = new List<PlayerInfo>();
		/// <summary>
		/// The order must match the switch Index values set in ConfigureCoroutine (0 rating, 1
		/// army, 2 stars, 3 prestige), because the page switch handlers index this array with
		/// but.Index. It holds the same list objects as the fields above, so the lists are only
		/// ever cleared and refilled, never reassigned.
		/// </summary>
		private static  List<PlayerInfo>[] s_list = { s_topPlayers, s_topArmies, s_topStars, s_topPrestige };
		/// <summary>
		/// Null means no cached ladder; it is set on every successful OnRequest.
		/// </summary>
		private static DateTime? s_timeLastRequestUtc;
		/// <summary>
		/// Scope the server reported ("isCluster"); Request compares it with
		/// Player.current.isGlobalTop before reusing the cache.
		/// </summary>
		private static bool s_isGlobal;
		/// <summary>
		/// Rating at the time of the last fetch; a different rating forces a new request.
		/// </summary>
		private static int s_lastRating;
		private static int s_maxCount = MaxCountTopPlayersDefault;
		/// <summary>
		/// Server "days" value, shown in the FightingLast text only when positive.
		/// </summary>
		private static int s_countDay;
		/// <summary>
		/// Either "name (prestige)" or null when the server sent no champion name.
		/// </summary>
		private static string s_lastArenaChampion;

		/// <summary>
		/// Entries per page, and also the number of row buttons ConfigurePage walks, so infoButtons
		/// and playerInfoButtons need at least this many elements.
		/// </summary>
		public const int CountOnePage = 8;

		public PPButtonBase exitButton;
		public Transform top2;
		public Transform top3;
		public Transform top4;
		public Transform buttonWrapper;
		public PPSpriteButton friendsButton;
		public PPSpriteButton duelsButton;
		public PPButtonBase onlineArenaButton;
		public PPSpriteButton ratingButton;
		public PPSpriteButton armyButton;
		public PPSpriteButton prestigeButton;
		public PPSpriteButton starsButton;
		public PPSpriteButton leftSwitch;
		public PPSpriteButton rightSwitch;
		public PPSpriteButton armyHelpButton;
		public PPSprite topButtonSprite;
		public PPOpacityController controller;
		public PPSprite waitingSprite;
		public PPTextMesh playerName;
		public PPTextMesh clanName;
		public PPTextMesh playerFeature;
		public PPTextMesh textUnderTop;
		public PPTextMesh arenaChampionName;
		public ClansPopupClan clansPopupClanPrototype;
		public HeroProfilePopup heroProfilePopupPrototype;
		public OnlineArenaPopup onlineArenaPopupPrototype;
		public PPSpriteButton localLanguageButton;
		public PPSprite localLanguageSprite;
		public PPSpriteButton[] infoButtons;
		public PPSpriteButton[] playerInfoButtons;

		#region Value
		/// <summary>
		/// Own rating: used as the player's entry in the rating list, forwarded to
		/// DuelsFriendsPopup, and compared with s_lastRating for cache reuse.
		/// </summary>
		[NonSerialized]
		public int rating;
		/// <summary>
		/// Kept so OnDestroy can stop a load that is still running.
		/// </summary>
		private IEnumerator _configureCoroutine;
		/// <summary>
		/// Zero-based page index into the list currently shown.
		/// </summary>
		private int _numPage;
		/// <summary>
		/// Reused buffer that GetPage refills for each page.
		/// </summary>
		private List<PlayerInfo> _onePage;
		/// <summary>
		/// Handshake between Request/OnRequest and the waiting ConfigureCoroutine.
		/// </summary>
		private bool _isCompleted;
		private bool _isSuccessful;
		/// <summary>
		/// True while a load runs or a clan or profile popup opened from a row is open.
		/// </summary>
		private bool _locking;
		#endregion

		#region Constant
		private const string AnyLanguage = "world";
		private const string Local = "local";
		#endregion

		#region API
		/// <summary>
		/// Forgets all static ladder data so the next Request always goes to the server.
		/// </summary>
		public static void ClearCache()
		{
			s_timeLastRequestUtc = null;
			s_isGlobal = false;
			s_lastRating = 0;
			s_topPlayers.Clear();
			s_topArmies.Clear();
			s_topStars.Clear();
			s_topPrestige.Clear();
			s_maxCount = MaxCountTopPlayersDefault;
			s_countDay = 0;
			s_lastArenaChampion = null;
		}
		#endregion

		#region Overridden
		protected override void OnConfigure()
		{
			// Initial icon comes from the player preference; LanguageIcon later replaces it with
			// the scope the server actually served.
			localLanguageSprite.startSprite = Player.current.isGlobalTop ? AnyLanguage : Local;

			exitButton.Tap = CloseHandler;

			duelsButton.Tap = OnDuelsButtonTap;

			// Selects the rating tab and starts the first load.
			OnRatingButtonTap(ratingButton);

			leftSwitch.Tap = OnLeftSwitchTap;
			rightSwitch.Tap = OnRightSwitchTap;

			ratingButton.keepPressed = true;
			ratingButton.Tap = OnRatingButtonTap;

			// The army help button is enabled only while the army tab is active.
			armyHelpButton.IsEnabled = false;
			armyHelpButton.Tap = delegate (PPButtonBase button)
			{
				AlertPopup.Create(Localization.GetMessage("DuelsTopPopup.ArmyHelpText"));
			};

			armyButton.Tap = delegate (PPButtonBase button)
			{
				if (_locking)
				{
					return;
				}
				// The active tab stays pressed and stops taking input, and the other tabs take
				// input again; the region handler below finds the active tab by its
				// ShouldReceiveInput being false.
				armyHelpButton.IsEnabled = true;
				armyButton.keepPressed = ratingButton.ShouldReceiveInput = prestigeButton.ShouldReceiveInput = starsButton.ShouldReceiveInput = true;
				ratingButton.keepPressed = prestigeButton.keepPressed = starsButton.keepPressed = armyButton.ShouldReceiveInput = false;
				_numPage = 0;

				// The reference is overwritten by each new load; _locking keeps a second load from
				// starting while one is running.
				StartCoroutine(_configureCoroutine = ConfigureCoroutine("army"));
			};

			prestigeButton.Tap = delegate (PPButtonBase button)
			{
				if (_locking)
				{
					return;
				}
				armyHelpButton.IsEnabled = false;
				prestigeButton.keepPressed = ratingButton.ShouldReceiveInput = armyButton.ShouldReceiveInput = starsButton.ShouldReceiveInput = true;
				ratingButton.keepPressed = armyButton.keepPressed = starsButton.keepPressed = prestigeButton.ShouldReceiveInput = false;
				_numPage = 0;

				StartCoroutine(_configureCoroutine = ConfigureCoroutine("prestige"));
			};

			starsButton.Tap = delegate (PPButtonBase button)
			{
				if (_locking)
				{
					return;
				}
				armyHelpButton.IsEnabled = false;
				starsButton.keepPressed = ratingButton.ShouldReceiveInput = armyButton.ShouldReceiveInput = prestigeButton.ShouldReceiveInput = true;
				ratingButton.keepPressed = armyButton.keepPressed = prestigeButton.keepPressed = starsButton.ShouldReceiveInput = false;
				_numPage = 0;

				StartCoroutine(_configureCoroutine = ConfigureCoroutine("stars"));
			};

			localLanguageButton.Tap = delegate (PPButtonBase b)
			{
				// The prompt names the scope the player would switch to, the opposite of the
				// current preference.
				string lang = Player.current.isGlobalTop ? "DuelsTopPopup.Region2".Localize() : "DuelsTopPopup.GlobalTop".Localize();
				PromptPopup.Create(string.Format("DuelsTopPopup.Region1".Localize(), lang), 1f, 1f).onResult = delegate (PromptPopup result)
				{
					if (result.result == PromptPopupResult.Yes)
					{
						// The flipped preference is sent with the next ladder request; the tab to
						// reload is the one whose input is disabled.
						Player.current.isGlobalTop = !Player.current.isGlobalTop;

						if (!ratingButton.ShouldReceiveInput)
						{
							StartCoroutine(_configureCoroutine = ConfigureCoroutine("rating"));
						}
						else if (!prestigeButton.ShouldReceiveInput)
						{
							StartCoroutine(_configureCoroutine = ConfigureCoroutine("prestige"));
						}
						else if (!armyButton.ShouldReceiveInput)
						{
							StartCoroutine(_configureCoroutine = ConfigureCoroutine("army"));
						}
						else
						{
							StartCoroutine(_configureCoroutine = ConfigureCoroutine("stars"));
						}
					}
				};
			};

			friendsButton.Tap = delegate (PPButtonBase b)
			{
				// The rating is read before Close so it can be passed to the friends popup.
				int myRating = rating;
				this.Close();
				var p =(DuelsFriendsPopup) Spawn(b.ObjectReference.GetComponent<Popup>());
				p.myRating = myRating;
			};

			onlineArenaButton.Tap = delegate (PPButtonBase b)
			{
				if (Player.current.level >= OnlineArenaOpenLevel)
				{
					this.Close();
					Spawn(onlineArenaPopupPrototype);
				}
				else
				{
					AlertPopup.Create(string.Format("DuelsTopPopup.ArenaWillOpens".Localize(), OnlineArenaOpenLevel));
				}
			};
		}

		private IEnumerator ConfigureCoroutine(string type)
		{
			// Locks before requesting so taps during the wait are ignored.
			_locking = true;

			Request();

			// Polls once per frame; the flags are set at once by the cached path in Request, or
			// later by the OnRequest callback.
			while (!_isCompleted)
			{
				yield return null;
			}
				
			// Shows the scope actually stored in s_isGlobal, which may differ from the preference.
			LanguageIcon(s_isGlobal);

			// A failure is handled only on the rating tab, by alerting and then moving to the
			// duels popup; on the other tabs the code goes on and shows whatever the static lists
			// hold.
			if (!_isSuccessful && type == "rating")
			{
				AlertPopup.Create("DuelsTopPopup.CantGetTop".Localize()).onClose = delegate (AlertPopup p)
				{
					OnDuelsButtonTap(duelsButton);
				};
				_locking = false;
				yield break;
			}

			// Resets the champion line and text position; only the prestige branch moves the text
			// up to -185, to make room for the champion name.
			arenaChampionName.text = string.Empty;
			textUnderTop.transform.localPosition = new Vector3(textUnderTop.transform.localPosition.x, -206, textUnderTop.transform.localPosition.z);

			if (type == "stars")
			{
				// Index tells the page switches which list in s_list to page through.
				leftSwitch.Index = 2;
				rightSwitch.Index = 2;
				textUnderTop.text = string.Empty;
				ConfigurePage(_numPage, s_topStars);
				ConfigureButtonSwitch(_numPage, s_topStars);
			}
			else if (type == "army")
			{
				leftSwitch.Index = 1;
				rightSwitch.Index = 1;
				textUnderTop.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
				textUnderTop.text = Utilities.ScaleStringWidth(Player.current.cache.name, 20) + ",\n" + "DuelsTopPopup.ArmyTotalStrength".Localize() + ":\n" + Player.current.CalculateTotalStrengthArmy();

				ConfigurePage(_numPage, s_topArmies);
				ConfigureButtonSwitch(_numPage, s_topArmies);
			}
			else if (type == "prestige")
			{
				leftSwitch.Index = 3;
				rightSwitch.Index = 3;
				textUnderTop.transform.localScale = new Vector3(1f, 1f, 1f);

				if (!string.IsNullOrEmpty(s_lastArenaChampion))
				{
					textUnderTop.transform.localPosition = new Vector3(textUnderTop.transform.localPosition.x, -185, textUnderTop.transform.localPosition.z);
					textUnderTop.text = "DuelsTopPopup.LastChampion".Localize();
					arenaChampionName.text = s_lastArenaChampion;
				}
				else if (s_countDay > 0)
				{
					// PPText.Decline picks the form of the word "day" that matches s_countDay.
					textUnderTop.text = string.Format("DuelsTopPopup.FightingLast".Localize(), s_countDay, PPText.Decline(s_countDay, "Common.Day".Localize(), "Common.DayGenitive".Localize(), "Common.DayPlural".Localize(), "Common.DayNominativePlural".Localize(), "Common.DayGenitivePlural".Localize()));
				}

				ConfigurePage(_numPage, s_topPrestige);
				ConfigureButtonSwitch(_numPage, s_topPrestige);
			}
			else
			{
				textUnderTop.transform.localScale = new Vector3(1f, 1f, 1f);
				leftSwitch.Index = 0;
				rightSwitch.Index = 0;
				if (s_countDay > 0)
				{
					textUnderTop.text = string.Format("DuelsTopPopup.FightingLast".Localize(), s_countDay, PPText.Decline(s_countDay, "Common.Day".Localize(), "Common.DayGenitive".Localize(), "Common.DayPlural".Localize(), "Common.DayNominativePlural".Localize(), "Common.DayGenitivePlural".Localize()));
				}
				ConfigurePage(_numPage, s_topPlayers);
				ConfigureButtonSwitch(_numPage, s_topPlayers);
			}

			// Waits one frame after filling the text before the fade starts.
			yield return null;

			float time = 0f;
			float appearTime = 0.12f;
			// Fades in over 0.12 s with the waiting sprite fading out inversely; for example, at
			// time 0.06 the content is at 0.5 opacity and the sprite is at 0.5.
			while (time < appearTime)
			{
				controller.opacity = Mathf.Lerp(0f, 1f, time / appearTime);
				if (waitingSprite)
				{
					waitingSprite.opacity = 1f - controller.opacity;
				}
				time += Time.deltaTime;
				yield return null;
			}
			controller.opacity = 1f;
			if (waitingSprite)
			{
				waitingSprite.opacity = 0f;
				// The waiting sprite exists only for the first load; later loads skip it because
				// the Unity null check on the destroyed object fails.
				Destroy(waitingSprite.gameObject);
			}

			_configureCoroutine = null;
			_locking = false;
		}

		/// <summary>
		/// Picks the header layout: four buttons (top4) with friends and arena, three buttons
		/// (top3) with one of them, and two buttons (top2) with neither.
		/// </summary>
		protected override void OnPreConfigure()
		{
			base.OnPreConfigure();

			_locking = false;
			_numPage = 0;
			_onePage = new List<PlayerInfo>();

			var reg = RegisterProvider.GetRegisterProvider(Player.current.cache.registerType);

			if (reg.hasFriends && Player.current.arenaAvailable)
			{
				top2.gameObject.SetActive(false);
				top3.gameObject.SetActive(false);
				top4.gameObject.SetActive(true);
				duelsButton.transform.localPosition = new Vector3(-288.0f, duelsButton.transform.localPosition.y, duelsButton.transform.localPosition.z);
				topButtonSprite.transform.localPosition = new Vector3(-119.0f, topButtonSprite.transform.localPosition.y, topButtonSprite.transform.localPosition.z);
				friendsButton.transform.localPosition = new Vector3(49.0f, friendsButton.transform.localPosition.y, friendsButton.transform.localPosition.z);
				onlineArenaButton.transform.localPosition = new Vector3(218.0f, onlineArenaButton.transform.localPosition.y, onlineArenaButton.transform.localPosition.z);
				buttonWrapper.localPosition = new Vector3(29f, buttonWrapper.localPosition.y, buttonWrapper.localPosition.z);

				// Narrower button scale so four buttons fit in one row.
				topButtonSprite.scale = new Vector2(0.72f, 1.1f);
				duelsButton.GetComponent<PPSprite>().scale = new Vector2(0.72f, 1.1f);
				friendsButton.GetComponent<PPSprite>().scale = new Vector2(0.72f, 1.1f);
				onlineArenaButton.GetComponent<PPSprite>().scale = new Vector2(0.72f, 1.1f);
			}
			else if (reg.hasFriends && !Player.current.arenaAvailable)
			{
				top2.gameObject.SetActive(false);
				top4.gameObject.SetActive(false);
				top3.gameObject.SetActive(true);
				friendsButton.transform.gameObject.SetActive(true);
				onlineArenaButton.transform.gameObject.SetActive(false);
			}
			else if (!reg.hasFriends && Player.current.arenaAvailable)
			{
				top2.gameObject.SetActive(false);
				top4.gameObject.SetActive(false);
				top3.gameObject.SetActive(true);
				friendsButton.transform.gameObject.SetActive(false);
				onlineArenaButton.transform.gameObject.SetActive(true);
			}
			else
			{
				top2.gameObject.SetActive(true);
				top3.gameObject.SetActive(false);
				top4.gameObject.SetActive(false);
				friendsButton.transform.gameObject.SetActive(false);
				onlineArenaButton.transform.gameObject.SetActive(false);
				topButtonSprite.transform.localPosition = new Vector3(121.0f, 254.0f, -2.0f);
				duelsButton.transform.localPosition = new Vector3(-133.0f, 254.0f, -2.0f);
				topButtonSprite.scale = new Vector2(1f, 1f);
				duelsButton.GetComponent<PPSprite>().scale = new Vector2(1f, 1f);
			}
		}

		/// <summary>
		/// Stops a running load so it no longer updates this popup's UI after it is destroyed.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (_configureCoroutine != null)
			{
				StopCoroutine(_configureCoroutine);
				_configureCoroutine = null;
			}
		}
		#endregion

		#region EventHandlers

		/// <summary>
		/// Closes and opens the popup the button references; also used to leave after a failed
		/// rating load.
		/// </summary>
		private void OnDuelsButtonTap(PPButtonBase b)
		{
			Close();
			Spawn(b.ObjectReference.GetComponent<Popup>());
		}
		#endregion

		#region Utility

		/// <summary>
		/// Copies one page slice into player; for example, count 2 with 20 entries copies indexes
		/// 16 to 19, and an invalid page leaves player empty.
		/// </summary>
		private void GetPage(List<PlayerInfo> player, int count, List<PlayerInfo> top)
		{
			player.Clear();
			if (!CanGetPage(count, top))
			{
				return;
			}

			for (int i = count * CountOnePage; i < Mathf.Min(top.Count, (count + 1) * CountOnePage); i++)
			{
				player.Add(top[i]);
			}
		}

		private bool CanGetPage(int count, List<PlayerInfo> top)
		{
			// A page is valid when it is non-negative and its first index exists; with 16 entries,
			// page 2 starts at index 16 and is invalid, so only pages 0 and 1 exist.
			return !(count < 0 || ((top.Count <= count * CountOnePage)));
		}

		private void ConfigureButtonSwitch(int count, List<PlayerInfo> top)
		{
			leftSwitch.IsEnabled = CanGetPage(count - 1, top) ? true : false;
			rightSwitch.IsEnabled = CanGetPage(count + 1, top) ? true : false;
		}

		/// <summary>
		/// Builds three column strings; the playerName and clanName labels are used to scale each
		/// row's text, and are then overwritten with the whole column.
		/// </summary>
		private void ConfigurePage(int count, List<PlayerInfo> list)
		{
			GetPage(_onePage, count, list);

			// Clears every row button first, so rows past the end of a short page keep no handlers
			// from an earlier page.
			for (int i = 0; i < CountOnePage; i++)
			{
				playerInfoButtons[i].IsEnabled = false;
				playerInfoButtons[i].Tap = null;
				infoButtons[i].IsEnabled = false;
				infoButtons[i].Tap = null;
			}

			var textName = new StringBuilder();
			var textClan = new StringBuilder();
			var textFeature = new StringBuilder();
			for (int i = 0; i < Mathf.Min(CountOnePage, _onePage.Count); i++)
			{
				// Copied into locals so each closure keeps its own row's clan and player ids.
				var idClan = _onePage[i].clanId;
				if (idClan > 0)
				{
					infoButtons[i].IsEnabled = true;
					infoButtons[i].Tap = delegate (PPButtonBase b)
					{
						if (_locking)
						{
							return;
						}
						_locking = true;
						var clansPopupClan = (ClansPopupClan)Spawn(clansPopupClanPrototype);
						clansPopupClan.clanId = idClan;
						// Remembers the player's clan id; if it changed while the clan popup was
						// open, closing that popup also closes this one.
						var id = Player.current.cache.clans.id;
						clansPopupClan.onClose = delegate (ClansPopupClan p)
						{
							if (id != Player.current.cache.clans.id)
							{
								Close();
							}
							_locking = false;
						};
					};
				}

				if (_onePage[i].id > 0)
				{
					playerInfoButtons[i].IsEnabled = true;
					var idPlayer = _onePage[i].id;
					playerInfoButtons[i].Tap = delegate(PPButtonBase b)
					{
						if (_locking)
						{
							return;
						}
						_locking = true;
						var heroProfilePopup = (HeroProfilePopup)Spawn(heroProfilePopupPrototype);
						heroProfilePopup.playerId = idPlayer;
						heroProfilePopup.onClose = delegate (HeroProfilePopup p)
						{
							_locking = false;
						};
					};
				}

				if (_onePage[i].isSelf)
				{
					// The player's own row is wrapped in a color tag in all three columns.
					textName.Append("<color=#" + CommonUI.current.positiveColor.ToHex() + ">");
					textFeature.Append("<color=#" + CommonUI.current.positiveColor.ToHex() + ">");
					textClan.Append("<color=#" + CommonUI.current.positiveColor.ToHex() + ">");
				}
				// Rank comes from _numPage, which every caller passes as count; for example, page
				// 1, row 0 is rank 9.
				playerName.text = (_numPage * CountOnePage + i + 1) + ". " + _onePage[i].name;

				Utilities.ScaleTextWidth(playerName, MaxSizeWidthNameClan);
				textName.Append(playerName.text);
				textFeature.Append(_onePage[i].feature);

				// A null clan name is shown as "-".
				clanName.text = _onePage[i].clanName == null ? "-" : _onePage[i].clanName;
				Utilities.ScaleTextWidth(clanName, MaxSizeWidthNameClan);
				textClan.Append(clanName.text);

				if (_onePage[i].isSelf)
				{
					textName.Append("</color>");
					textFeature.Append("</color>");
					textClan.Append("</color>");
				}
				textName.Append("\n");
				textFeature.Append("\n");
				textClan.Append("\n");
			}

			playerName.text = textName.ToString();

			clanName.text = textClan.ToString();

			playerFeature.text = textFeature.ToString();
		}

		/// <summary>
		/// Replaces the player's own entry with a fresh one from local values, keeping the order:
		/// descending by feature, and on equal features by name ascending. For example, with
		/// features [90,70,50], a value of 70 and own name "B": an entry "C" at 70 compares
		/// greater, so the player goes in at index 1; against "A" the loop goes on and the player
		/// goes in before 50, at index 2.
		/// </summary>
		private void AddYourselftoTop(List<PlayerInfo> list, int paramFeature)
		{
			// Only the first entry flagged isSelf is removed.
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].isSelf)
				{
					list.RemoveAt(i);
					break;
				}
			}

			// No id is set on this entry, so whether its row gets a profile button depends on the
			// default of PlayerInfo.id.
			var your = new PlayerInfo()
			{
				name = Player.current.cache.name,
				feature = paramFeature,
				clanName = Player.current.cache.clans.id == 0 ? string.Empty : Player.current.cache.clans.name,
				clanId = Player.current.cache.clans.id,
				isSelf = true
			};

			// An empty list ends up holding only the player.
			if (list.Count == 0)
			{
				list.Add(your);
				return;
			}

			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].feature < paramFeature || (list[i].feature == paramFeature && list[i].name.CompareTo(Player.current.cache.name) > 0))
				{
					list.Insert(i, your);
					break;
				}
				// No lower entry was found, so the player goes last.
				if (i == list.Count - 1)
				{
					list.Add(your);
					break;
				}
			}
			// Trims to s_maxCount, which can drop the player's own entry again if it landed last.
			while (list.Count > s_maxCount)
			{
				list.RemoveAt(list.Count - 1);
			}
		}

		private void OnRequest(RemoteRequest request)
		{
			// Unity null check: the callback can arrive after the popup was destroyed.
			if (!this)
			{
				return;
			}

			if (request.status != RemoteRequestStatus.Success)
			{
				_isSuccessful = false;
				_isCompleted = true;
				return;
			}

			_numPage = 0;
			JObject json = request.result;

			// These statics are updated before the ladder check below, so they change even when
			// the request then counts as failed.
			s_isGlobal = json.Bool("isCluster");
			s_countDay = json.Int("days");
			s_lastArenaChampion = string.IsNullOrEmpty(json.String("lastArenaChampionName")) ? null : string.Format("{0} ({1})", json.String("lastArenaChampionName"), json.Int("lastArenaChampionPrestige"));

			JArray topTen = json.Array("ladder");
			JArray topStars = json.Array("stars");
			JArray topArmies = json.Array("army");
			JArray topPrestige = json.Array("prestige");

			// Only the ladder array is required; a missing stars, army or prestige array leaves
			// that list empty.
			if (topTen == null)
			{
				_isCompleted = true;
				_isSuccessful = false;
				return;
			}

			// A missing or non-positive maxCount falls back to the default of 500.
			s_maxCount = json.Int("maxCount") <= 0 ? MaxCountTopPlayersDefault : json.Int("maxCount");

			s_topPlayers.Clear();
			for (int ind = 0; ind < topTen.Count; ind++)
			{
				var pl = (JObject)topTen[ind];
				s_topPlayers.Add(new PlayerInfo()
				{
					name = pl.String("name"),
					id = pl.Int("id"),
					feature = pl.Int("rating"),
					clanName = pl.String("clanName"),
					clanId = pl.Int("clanId"),
					isSelf = pl.Bool("isSelf"),
					locale = pl.String("locale")
				});
			}

			s_topArmies.Clear();
			if (topArmies != null)
			{
				for (int ind = 0; ind < topArmies.Count; ind++)
				{
					var pl = (JObject)topArmies[ind];
					s_topArmies.Add(new PlayerInfo()
					{
						name = pl.String("name"),
						clanName = pl.String("clanName"),
						feature = pl.Int("totalArmyStrength"),
						clanId = pl.Int("clanId"),
						id = pl.Int("id"),
						isSelf = pl.Bool("isSelf"),
						locale = pl.String("locale")
					});
				}
			}


			s_topStars.Clear();
			if (topStars != null)
			{
				for (int ind = 0; ind < topStars.Count; ind++)
				{
					var pl = (JObject)topStars[ind];
					s_topStars.Add(new PlayerInfo()
					{
						name = pl.String("name"),
						clanName = pl.String("clanName"),
						feature = pl.Int("stars"),
						id = pl.Int("id"),
						clanId = pl.Int("clanId"),
						isSelf = pl.Bool("isSelf"),
						locale = pl.String("locale")
					});
				}
			}

			s_topPrestige.Clear();
			var prestigeSelf = 0;
			if (topPrestige != null)
			{
				for (int ind = 0; ind < topPrestige.Count; ind++)
				{
					var pl = (JObject)topPrestige[ind];
					s_topPrestige.Add(new PlayerInfo()
					{
						name = pl.String("name"),
						clanName = pl.String("clanName"),
						feature = pl.Int("prestige"),
						id = pl.Int("id"),
						clanId = pl.Int("clanId"),
						isSelf = pl.Bool("isSelf"),
						locale = pl.String("locale")
					});
				}
				// Own prestige comes from the server entry flagged isSelf and stays 0 when there
				// is none.
				foreach (var player in s_topPrestige)
				{
					if (player.isSelf)
					{
						prestigeSelf = player.feature;
					}
				}
			}

			LanguageIcon(s_isGlobal);

			// Every list gets the player's entry built from local values, not from the server
			// entry.
			AddYourselftoTop(s_topPlayers, rating);
			AddYourselftoTop(s_topArmies, (int)Player.current.CalculateTotalStrengthArmy());
			AddYourselftoTop(s_topStars, Player.current.cache.clans.playerStars);
			AddYourselftoTop(s_topPrestige, prestigeSelf);
			// Records the time and rating that Request checks for cache reuse.
			s_timeLastRequestUtc = DateTime.UtcNow;
			s_lastRating = rating;

			_isCompleted = true;
			_isSuccessful = true;
		}

		/// <summary>
		/// Either serves the cached lists synchronously or starts the remote ladder request.
		/// </summary>
		private void Request()
		{
			_isCompleted = false;
			_isSuccessful = false;

			if (s_timeLastRequestUtc.HasValue)
			{
				var currentTimeUtc = DateTime.UtcNow;
				var elapsed = (currentTimeUtc - s_timeLastRequestUtc.Value).TotalSeconds;
				// The cache is reused only if it is younger than 900 s, the rating is unchanged
				// and the stored scope matches the preference; the prestige list is left as
				// stored, because its own value came from the server.
				if (elapsed < TimeLastRequestExpires && rating == s_lastRating && s_isGlobal == Player.current.isGlobalTop)
				{
					LanguageIcon(s_isGlobal);

					AddYourselftoTop(s_topPlayers, rating);
					AddYourselftoTop(s_topArmies, (int)Player.current.CalculateTotalStrengthArmy());
					AddYourselftoTop(s_topStars, Player.current.cache.clans.playerStars);

					_isCompleted = true;
					_isSuccessful = true;
					return;
				}
			}

			// Asynchronous; OnRequest sets the completion flags when the request finishes.
			Remote.current.GetLadder(Player.current.isGlobalTop).OnCompleted(OnRequest);
		}

		/// <summary>
		/// Same tab pattern as the army, prestige and stars handlers, also used for the first load
		/// from OnConfigure.
		/// </summary>
		private void OnRatingButtonTap(PPButtonBase but)
		{
			if (_locking)
			{
				return;
			}

			armyHelpButton.IsEnabled = false;
			ratingButton.keepPressed = armyButton.ShouldReceiveInput = prestigeButton.ShouldReceiveInput = starsButton.ShouldReceiveInput = true;
			prestigeButton.keepPressed = armyButton.keepPressed = starsButton.keepPressed = ratingButton.ShouldReceiveInput = false;
			_numPage = 0;

			leftSwitch.Tap = OnLeftSwitchTap;
			rightSwitch.Tap = OnRightSwitchTap;

			StartCoroutine(_configureCoroutine = ConfigureCoroutine("rating"));
		}

		private void OnRightSwitchTap(PPButtonBase but)
		{
			// The switch Index picks which of the four lists to page through.
			if (!CanGetPage(_numPage + 1, s_list[but.Index]))
				return;
			_numPage++;

			ConfigureButtonSwitch(_numPage, s_list[but.Index]);
			ConfigurePage(_numPage, s_list[but.Index]);
		}

		private void OnLeftSwitchTap(PPButtonBase but)
		{
			if (!CanGetPage(_numPage - 1, s_list[but.Index]))
				return;
			_numPage--;

			ConfigureButtonSwitch(_numPage, s_list[but.Index]);
			ConfigurePage(_numPage, s_list[but.Index]);
		}

		/// <summary>
		/// Sets the icon and the button's normal, tap, hover and disabled sprite names from the
		/// "world" or "local" base name.
		/// </summary>
		private void LanguageIcon(bool global)
		{
			var n = global ? AnyLanguage : Local;

			localLanguageSprite.startSprite = n;
			localLanguageSprite.Play(n);
			localLanguageButton.NormalState = n;
			localLanguageButton.PressedState = n + "_tap";
			localLanguageButton.HoverState = n + "_hover";
			localLanguageButton.DisabledState = n + "_disabled";
		}
		#endregion
	}
}
