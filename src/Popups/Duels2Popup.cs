/*
 * Shows the duel lobby and starts duels from it. OnConfigure starts DuelsPopupCoroutine, which
 * settles any pending duel result with the server, saves the metagame screen, checks the army,
 * fetches the duels status and hands the parsed configuration to Configure. Configure fills the
 * rating, league, rewards, recent defenses and a ladder window around the player. CheckLoading
 * reports loading until that coroutine sets _isLoaded. Update polls the shared chest object every
 * frame. A battle tap runs TryStartBattle, which spends the duel through the chest, then opens the
 * start popup and a matching popup whose consume callback saves the player.
 */
using System;
using System.Collections;
using System.Text;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using RalteNex.Wrapped;
using UnityEngine;
namespace BravelandOnline
{
	public class Duels2Popup : Popup
	{
		public PPButtonBase closeButton;
		public PPTextMesh rankLabel;
		public PPSprite leagueIcon;
		public PPSprite back;
		public PPTextMesh leagueLabel;
		public PPTextMesh ladderLabel;
		public PPTextMesh numLabel;
		public PPTextMesh defensesLabel;
		public PPTextMesh countGold;
		public PPTextMesh countDiamonds;
		public PPTextMesh title;
		public PPButtonBase battleButton;
		public PPTextMesh battleLabel;
		public PPOpacityController cooldownGroup;
		public CostGroup cooldownCost;
		public TimerGroup cooldownTimer;
		public PPButtonBase chestButton;
		public TimerGroup chestTimer;
		public GameObject chestMedals;
		public PPTextMesh chestMedalsTitle;
		public PPTextMesh chestMedalsText;
		public Shop2ChestResultPopup chestResultPopupPrototype;
		public ArmySelectPopup armySelectPopupPrototype;
		public DuelStartPopup duelStartPopupPrototype;
		public PPSpriteButton friendsButton;
		public PPSpriteButton topButton;
		public PPSprite duelButtonSprite;
		public Transform top2;
		public Transform top3;
		public Transform top4;
		public Duels2PopupPvpSettings pvpSettingsPopupPrototype;
		public PPButtonBase pvpSettingsButton;
		public PPTextMesh pvpSettingsLabel;
		public PPButtonBase onlineArenaButton;
		public OnlineArenaPopup onlineArenaPopupPrototype;
		/// <summary>
		/// Width passed to Utilities.ScaleTextWidth when a defense name is shrunk to fit.
		/// </summary>
		const int MaxWidthDefenseName = 210;
		const int MaxWidthLadderName = 210;
		DuelsConfiguration _config;
		ChestDuels _chest;
		/// <summary>
		/// _chestAvailable and _duelAvailable hold the last seen availability, so Update only calls
		/// the refresh methods when the value flips.
		/// </summary>
		bool _chestAvailable;
		bool _duelAvailable;
		int _playerLeague;
		int _playerRating;
		int _leadership;
		/// <summary>
		/// Set only at the end of DuelsPopupCoroutine, so it stays false on every early exit.
		/// </summary>
		bool _isLoaded = false;
		/// <summary>
		/// Holds the running SaveChestDuel so OnDestroy can stop it; the coroutine sets it back to
		/// null when its save completes.
		/// </summary>
		IEnumerator _saveChestDuel = null;

		/// <summary>
		/// Checked by OnBattleNewTap so that repeated taps are ignored while a matching popup
		/// exists.
		/// </summary>
		PvpMatchingPopup _matchingPopup;
		/// <summary>
		/// Starts at 1 and is replaced by the status response's goldFactor, which also defaults to
		/// 1; it is forwarded to the settings popup.
		/// </summary>
		float? goldFactor = 1f;

		protected override void OnPreConfigure ()
		{
			base.OnPreConfigure ();
		}

		/// <summary>
		/// Called from DuelsPopupCoroutine after a successful status request. The rating is taken
		/// from the ladder entry marked isSelf, or is 0 when there is none, and the league is
		/// derived from that rating.
		/// </summary>
		public void Configure(DuelsConfiguration config)
		{
			_config = config;

			RefreshPvpSettings();
		
			// The server can have this button destroyed, so the Unity object truth test guards the
			// tap wiring.
			if ((bool) pvpSettingsButton)
				pvpSettingsButton.Tap = b => {
					Duels2PopupPvpSettings s = (Duels2PopupPvpSettings) Spawn(pvpSettingsPopupPrototype);
					if (goldFactor != null)
					    s.goldFactor = (float) goldFactor;
					// The chosen mode is stored on the player, and the label is refreshed at once
					// to show its text and colour.
					s.onPick = v => {
						Player.current.duelSettings.matchMode = v;
						RefreshPvpSettings();
					};
				};

			battleButton.Tap = OnBattleNewTap;
			battleButton.IsEnabled = true;
		
			if (config.defenses != null)
			{
				StringBuilder defenses = new StringBuilder();
				// Each defense becomes one line: the fitted name, then a coloured won or lost
				// word, then the signed rank change when it is non-zero. For example, a delta of
				// 12 appends " (+12)" and a delta of -7 appends " (-7)".
				for (int i = 0; i < config.defenses.Length; ++i)
				{
					DuelsDefense duel = config.defenses[i];
					if (i > 0)
						defenses.AppendLine();
					// The label is used for measuring: the name is written to it, scaled, and read
					// back possibly shortened, before the full text overwrites it after the loop.
					defensesLabel.text = duel.name;
					Utilities.ScaleTextWidth(defensesLabel, MaxWidthDefenseName);
					defenses.Append(defensesLabel.text);
					defenses.Append(" <color=#");
					defenses.Append((duel.win ? CommonUI.current.negativeColor : CommonUI.current.positiveColor).ToHex());
					defenses.Append(">");
					defenses.Append(duel.win ? Localization.GetMessage("Duels2Popup.Won") : Localization.GetMessage("Duels2Popup.Lost"));
					if (duel.rankDelta != 0)
					{
						int rankDelta = duel.rankDelta;
						defenses.Append(rankDelta > 0 ? " (+" : " (");
						defenses.Append(rankDelta);
						defenses.Append(")");
					}
					defenses.Append("</color>");
				}
				defensesLabel.text = defenses.ToString();
				// Drops the builder's buffer once its text has been copied to the label.
				defenses.Length = 0;
				defenses.Capacity = 0;
			}
			else defensesLabel.text = string.Empty;
		
			// Both stay 0 when the ladder is null or has no self entry, so the league for rating 0
			// is shown and the window is centred on index 0.
			int playerRating = 0;
			int playerIndex = 0;
			for (int i = 0; config.ladder != null && i < config.ladder.Length; ++i)
			{
				DuelsLadderEntry entry = config.ladder[i];
				if (entry.isSelf)
				{
					playerRating = entry.rating;
					playerIndex = i;
					break;
				}
			}
		
			_playerRating = playerRating;
			int playerLeague = Tables.GetPlayerLeague(playerRating);
			_playerLeague = playerLeague;
		
			rankLabel.text = playerRating.ToString();
			// Sprite names count from 1, so league index 0 plays "league_1".
			leagueIcon.Play("league_" + (playerLeague + 1));
			leagueLabel.text = string.Format(Localization.GetMessage("Duels2Popup.League"), Tables.Leagues[playerLeague].GetLocalizedTitle());
		
			countGold.text = Tables.Leagues[playerLeague].GoldMin.ToString();
			int min = Tables.Leagues[playerLeague].DiamondsMin;
			int max = Tables.Leagues[playerLeague].DiamondsMax;
			countDiamonds.text = min.ToString();
			// A range is shown only when the bounds differ; for example, min 5 and max 10 give
			// "5-10".
			if (min != max)
				countDiamonds.text += "-" + max;
		
			if (config.ladder != null)
			{
				StringBuilder ladder = new StringBuilder();
				StringBuilder nums = new StringBuilder();

				// Neighbours are listed only if their rating lies in the player's league, from its
				// RatingMin up to the next league's RatingMin. In the top league the upper bound
				// stays -1, which WritePlayer treats as no limit.
				int leagueMinRating = Tables.Leagues[playerLeague].RatingMin;
				int leagueMaxRating = -1;
				// Below the top league, the first row shows the promotion threshold: the keeper
				// text beside the next league's minimum rating.
				if (playerLeague < Tables.Leagues.Length - 1)
				{
					leagueMaxRating = Tables.Leagues[playerLeague + 1].RatingMin;
					ladder.AppendLine(Localization.GetMessage("Duels2Popup.LeagueKeeper"));
					nums.AppendLine(leagueMaxRating.ToString());
				}

				// From index 2 on, a "..." row is added, and nums gets an empty line so the name
				// and number columns stay on matching rows.
				if (playerIndex >= 2)
				{
					ladder.AppendLine("...");
					nums.AppendLine(string.Empty);
				}
			
				// Writes up to two entries on each side of the player. WritePlayer skips indexes
				// outside the ladder and ratings outside the league, so a player at index 0 gets
				// only their own row and the two below. The player's own row passes no league
				// bounds and is drawn in playerFieldColor.
				WritePlayer(config, playerIndex - 2, string.Empty, ladder, nums, leagueMinRating, leagueMaxRating);
				WritePlayer(config, playerIndex - 1, string.Empty, ladder, nums, leagueMinRating, leagueMaxRating);
				WritePlayer(config, playerIndex, "#" + CommonUI.current.playerFieldColor.ToHex(), ladder, nums);
				WritePlayer(config, playerIndex + 1, string.Empty, ladder, nums, leagueMinRating, leagueMaxRating);
				WritePlayer(config, playerIndex + 2, string.Empty, ladder, nums, leagueMinRating, leagueMaxRating);
			
				ladderLabel.text = ladder.ToString();
				numLabel.text = nums.ToString();
			
				ladder.Length = 0;
				ladder.Capacity = 0;
			}
			else
			{
				ladderLabel.text = string.Empty;
				numLabel.text = string.Empty;
			}

			onlineArenaButton.Tap = OnOnlineArenaTap;
		}

		void OnOnlineArenaTap(PPButtonBase b)
		{
			// The arena needs player level 14. Below that, an alert passes the same 14 into the
			// localized text.
			if (Player.current.level >= 14) 
			{
				OnlineArenaPopup a = (OnlineArenaPopup) Spawn(onlineArenaPopupPrototype);
				// Hands over the leadership value from the last status response, which is -1 if
				// the server sent none.
				a.leadership = _leadership;
				Close();
			}
			else 
			{
				AlertPopup.Create(string.Format(Localization.GetMessage("Duels2Popup.ArenaWillOpens"), 14));
			}
		}

		/// <summary>
		/// Appends one ladder row to both builders and returns whether it did. A row is skipped
		/// when its index is outside the ladder, when its rating is below minLeagueRating, or, if
		/// maxLeagueRating is positive, when its rating is above it. For example, with bounds 1000
		/// and 1500 a rating of 1600 is skipped. A non-blank color wraps both columns in a color
		/// tag. config.ladder must be non-null.
		/// </summary>
		public bool WritePlayer(DuelsConfiguration config, int index, string color, StringBuilder ladder, StringBuilder nums, int minLeagueRating = 0, int maxLeagueRating = -1)
		{
			if (index < 0 || index >= config.ladder.Length)
				return false;
			DuelsLadderEntry player = config.ladder[index];
			if (player.rating < minLeagueRating || (maxLeagueRating > 0 && player.rating > maxLeagueRating))
				return false;
		
			if (!PPText.IsNullOrWhiteSpace(color))
			{
				ladder.Append("<color=" + color + ">");
				nums.Append("<color=" + color + ">");
			}

			ladderLabel.text = player.name;
			Utilities.ScaleTextWidth(ladderLabel, MaxWidthLadderName);
			ladder.Append(ladderLabel.text);
			// nums ends its line here, and ladder ends its line after the closing tag, so the two
			// columns keep the same row count.
			nums.AppendLine(player.rating.ToString());
		
			if (!PPText.IsNullOrWhiteSpace(color))
			{
				ladder.Append("</color>");
				nums.Append("</color>");
			}
		
			ladder.AppendLine();
			return true;
		}
		protected override bool CheckLoading ()
		{
			return !_isLoaded;
		}

		/// <summary>
		/// Starts the async load, then sets the chest and duel views from the player's chestDuels
		/// at once instead of waiting for the server. The friends and top taps read the rating
		/// before Close, spawn the popup the button references and pass it that rating.
		/// </summary>
		protected override void OnConfigure ()
		{
			_chest = Player.current.chestDuels;
			StartCoroutine(DuelsPopupCoroutine());
			_chestAvailable = _chest.count > 0;
			RefreshChest();
			_duelAvailable = _chest.isDuelAvailable;

			RefreshDuel();
		
			chestButton.Tap = OnChestTap;
			closeButton.Tap = CloseHandler;
			friendsButton.Tap = (b) => { int myRating = _playerRating; Close(); DuelsFriendsPopup pp = (DuelsFriendsPopup) Popup.Spawn(b.ObjectReference.GetComponent<Popup>()); pp.myRating = myRating; };
			topButton.Tap = (b) => { int myRating = _playerRating; Close(); DuelsTopPopup pp = (DuelsTopPopup) Popup.Spawn(b.ObjectReference.GetComponent<Popup>()); pp.rating = myRating; };
		}

		/// <summary>
		/// Stops the chest-save coroutine if it is still waiting for the save to finish.
		/// </summary>
		protected override void OnDestroy()
		{
			if (_saveChestDuel != null)
				StopCoroutine(_saveChestDuel);
			base.OnDestroy();
		}

		/// <summary>
		/// Runs in a fixed order: end the pending duel, save the screen, check the army stars, wait
		/// one second, fetch the status, lay out the buttons and call Configure. Each failure path
		/// closes this popup and exits, leaving _isLoaded false.
		/// </summary>
		IEnumerator DuelsPopupCoroutine()
		{
			_isLoaded = false;
			LoadingPopup duelsPopupLoading = null;
			Player player = Player.current;
			bool successfulEndDuel = true;
			// A duel result still held by the player is sent first. On success it is cleared and
			// saved. On failure, successfulEndDuel records this, and the result is dropped later
			// only if the status request succeeds.
			if (player.pendingDuel != null)
			{
				if (!duelsPopupLoading)
					duelsPopupLoading = LoadingPopup.Create(Localization.GetMessage("Duels2Popup.GetDuels"), 0.5f, 1f);
				using (var r = Remote.current.EndDuel(player.pendingDuel.MakeData()))
				{
					while (r.status == RemoteRequestStatus.Working)
						yield return null;
					if (r.status != RemoteRequestStatus.Success)
						successfulEndDuel = false;
					else
					{
						player.pendingDuel = null;
						successfulEndDuel = true;
						player.Save(false);
					}
				}
			}

			MetagameScreen screen = MetagameScreen.current;
			if (screen)
			{
				ISaveManagerSaveResult save;
				// The second argument is true only when no loading popup was created for a pending
				// duel.
				screen.Save(out save, !duelsPopupLoading);
				if (save != null)
				{
					while (!save.IsCompleted)
						yield return null;
					// Waits one more frame after completion before checking whether the save
					// succeeded.
					yield return null;
					if (!save.IsSuccessful)
					{
						if (duelsPopupLoading)
						{
							duelsPopupLoading.Close();
							duelsPopupLoading = null;
						}
						Close();
						yield break;
					}
				}
			}

			if (!duelsPopupLoading)
				duelsPopupLoading = LoadingPopup.Create(Localization.GetMessage("Duels2Popup.GetDuels"), 0.5f, 1f);
			// If the stars check fails, the loading popup is closed and awaited before the alert
			// appears. Closing the alert opens army selection.
			if (!BattleStartPopup.CheckUnitsPickedAtStars())
			{
				duelsPopupLoading.Close();
				while (duelsPopupLoading && duelsPopupLoading.isVisible)
					yield return null;
				AlertPopup.Create(Localization.GetMessage("BattleStartPopup.ArmyLimitStars")).onClose = (p) => {
					Popup.Spawn(armySelectPopupPrototype);
				};
				Close();
				yield break;
			}

			yield return new WaitForSeconds(1f);
		
			DuelsConfiguration config;
			using (var r = Remote.current.GetDuelsStatus())
			{
				while (r.status == RemoteRequestStatus.Working)
					yield return null;
			
				// The loading popup is dismissed and awaited before any result is handled, so the
				// alerts that follow do not overlap it.
				duelsPopupLoading.Close();
				while (duelsPopupLoading && duelsPopupLoading.isVisible)
					yield return null;
				// Server error codes map to their own alert or prompt, and any other code falls
				// back to the offline message. For "maintenance_warning", the accessTime extra is
				// used when present and not -1; otherwise the plain maintenance text is shown.
				if (r.status != RemoteRequestStatus.Success)
				{
					Close();
					if (r.error.code == "not_in_ladder")
					{
						PromptPopup.Create(Localization.GetMessage("Duels2Popup.RegForDuels"), 1f, 1f).onResult = p => {
							if (p.result == PromptPopupResult.Yes)
							{
								LobbyScreen.sOfferRegistration = true;
								Loader.LoadLevel("lobby");
							}
						};
					}
					else if (r.error.code == "is_banned")
						AlertPopup.Create(Localization.GetMessage("Duels2Popup.PlayerBanned"));
					else if (r.error.code == "maintenance")
						AlertPopup.Create(Localization.GetMessage("Duels2Popup.Maintenance"));
					else if (r.error.code == "invalid_version")
						PromptPopup.Create(Localization.GetMessage("Duels2Popup.UpdateAppForDuels"), 1f, 1f).onResult = p => {
							if (p.result == PromptPopupResult.Yes)
								UpdateGameScreen.LaunchUpdate();
						};
					else if (r.error.code == "maintenance_warning")
					{
						if (r.error.extra == null || r.error.extra.Int("accessTime", -1) == -1 )
							AlertPopup.Create(Localization.GetMessage("Duels2Popup.Maintenance"));
						else 
							AlertPopup.Create(string.Format(Localization.GetMessage("Duels2Popup.UpdateInProgress"), r.error.extra.Int("accessTime")));
					}  
					else
						AlertPopup.Create(Localization.GetMessage("Duels2Popup.PlayerOffline"));
					yield break;
				}

				// After a successful status request, a duel that failed to end earlier is
				// discarded instead of being sent again.
				if (!successfulEndDuel)
					player.pendingDuel = null;

				if (!r.result.Bool("showOnline"))
				{
					Destroy(pvpSettingsButton.gameObject);
				}

				// Missing fields default to a goldFactor of 1 and a leadership of -1.
				goldFactor = r.result.Float("goldFactor", 1f);

				_leadership = r.result.Int("leadership", -1);

				Player.current.arenaAvailable = r.result.Bool("arenaAvailable");

				config = new DuelsConfiguration(r.result);

				RegisterProvider provider =
					RegisterProvider.GetRegisterProvider(Player.current.cache.registerType);

				// There are four layouts, chosen by friends support and arena availability. With
				// both, the four-button strip is used, the buttons move to x -288, -119, 49 and
				// 218, and they are narrowed to scale 0.72 by 1.1. With exactly one, top3 is used
				// and only the matching extra button is shown. With neither, top2 is used with
				// just the duel and top buttons, set at fixed positions and scale 1.
				if (provider.hasFriends && Player.current.arenaAvailable)
				{
					top2.gameObject.SetActive(false);
					top3.gameObject.SetActive(false);
					top4.gameObject.SetActive(true);
					duelButtonSprite.transform.localPosition = new Vector3(-288f,
						duelButtonSprite.transform.localPosition.y,
						duelButtonSprite.transform.localPosition.z);
					topButton.transform.localPosition = new Vector3(-119f,
						topButton.transform.localPosition.y,
						topButton.transform.localPosition.z);
					friendsButton.transform.localPosition = new Vector3(49f,
						friendsButton.transform.localPosition.y,
						friendsButton.transform.localPosition.z);
					onlineArenaButton.transform.localPosition = new Vector3(218f,
						onlineArenaButton.transform.localPosition.y,
						onlineArenaButton.transform.localPosition.z);

					duelButtonSprite.scale = new Vector2(0.72f, 1.1f);
					topButton.GetComponent<PPSprite>().scale = new Vector2(0.72f, 1.1f);
					friendsButton.GetComponent<PPSprite>().scale = new Vector2(0.72f, 1.1f);
					onlineArenaButton.GetComponent<PPSprite>().scale = new Vector2(0.72f, 1.1f);
				}
				else if (provider.hasFriends && !Player.current.arenaAvailable)
				{
					top2.gameObject.SetActive(false);
					top4.gameObject.SetActive(false);
					top3.gameObject.SetActive(true);
					friendsButton.transform.gameObject.SetActive(true);
					onlineArenaButton.transform.gameObject.SetActive(false);
				}
				else if (!provider.hasFriends && Player.current.arenaAvailable)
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

					topButton.transform.localPosition = new Vector3(104f,254f,-2f);
					duelButtonSprite.transform.localPosition = new Vector3(-150f,254f,-2f);

					duelButtonSprite.scale = new Vector2(1f, 1f);
					topButton.GetComponent<PPSprite>().scale = new Vector2(1f, 1f);
				}
			}

			// Reached only after a successful status request, so config has been assigned.
			Configure(config);
		
			_isLoaded = true;
		}
	
		/// <summary>
		/// Availability changes trigger the full refresh. While the chest or duel is unavailable,
		/// its countdown, and for the duel the diamond price, are updated every frame.
		/// </summary>
		void Update()
		{
			bool chestAvailable = _chest.count > 0;
			if (chestAvailable != _chestAvailable)
			{
				_chestAvailable = chestAvailable;
				RefreshChest();
			}
		
			if (!chestAvailable)
				chestTimer.Set(_chest.secondsToChest);
		
			bool duelAvailable = _chest.isDuelAvailable;
			if (duelAvailable != _duelAvailable)
			{
				_duelAvailable = duelAvailable;
				RefreshDuel();
			}
		
			if (!duelAvailable)
			{
				cooldownTimer.Set(_chest.secondsToDuel);
				cooldownCost.Set(_chest.diamondsToDuel);
			}
		}
	
		void OnChestTap(PPButtonBase obj)
		{
			// Matches the enabled state that RefreshChest sets: the tap is ignored when no chest
			// is ready or when the medals are below medalsToUnlock.
			if (_chest.count == 0 || _chest.medalsTotal < Player.current.cache.vars.medalsToUnlock)
				return;
		
			// When offline, the player must confirm before the chest is consumed.
			if (!Remote.current.isOnline)
			{
				PromptPopup.Create(Localization.GetMessage("Duels2Popup.StarsNotCounted"), 1f, 1f).onResult = p => {
					if (p.result == PromptPopupResult.Yes)
						StartCoroutine(ConsumeChest());
				};
			}
			else
				StartCoroutine(ConsumeChest());
		}
	
		/// <summary>
		/// The ValueRef lets the chest coroutine report success. Only a success refreshes the chest
		/// view and starts a save, which is tracked in _saveChestDuel.
		/// </summary>
		IEnumerator ConsumeChest()
		{
			ValueRef<bool> success = new ValueRef<bool>();
			yield return StartCoroutine(_chest.Consume(_playerLeague, success));
			if (success.Value)
			{
				RefreshChest();
				yield return StartCoroutine(_saveChestDuel = SaveChestDuel());
			}
		}
	
		IEnumerator SaveChestDuel()
		{
			// Battle input is blocked until the save completes.
			battleButton.ShouldReceiveInput = false;
		
			var save = SaveManager.current.Save(Player.current, false);
			while (!save.IsCompleted)
				yield return null;
			_saveChestDuel = null;
		
			battleButton.ShouldReceiveInput = true;
		}
	
		/// <summary>
		/// Opacity shows either the chest timer or the medal counter. The displayed medal count is
		/// capped at the unlock target, so 12 medals against a target of 10 format as 10 and 10,
		/// with the receive title.
		/// </summary>
		void RefreshChest()
		{
			chestTimer.GetComponent<PPOpacityController>().opacity = !_chestAvailable ? 1f : 0f;
			chestMedals.GetComponent<PPOpacityController>().opacity = _chestAvailable ? 1f : 0f;
		
			chestButton.IsEnabled = _chestAvailable && _chest.medalsTotal >= Player.current.cache.vars.medalsToUnlock;
		
			if (!_chestAvailable)
			{
				chestMedalsTitle.text = string.Empty;
				chestTimer.Set(_chest.secondsToChest);
			}
			else
			{
				int medals = Mathf.Min(_chest.medalsTotal, Player.current.cache.vars.medalsToUnlock);
				int medalsToUnlock = Player.current.cache.vars.medalsToUnlock;
				chestMedalsText.text = string.Format(Localization.GetMessage("Duels2Popup.MedalsCounted"), medals, medalsToUnlock);
				if (_chest.medalsTotal >= Player.current.cache.vars.medalsToUnlock)
					chestMedalsTitle.text = string.Format("<color=#1B8200>{0}</color>", Localization.GetMessage("Duels2Popup.Receive"));
				else
					chestMedalsTitle.text = Localization.GetMessage("Duels2Popup.Medals");
			}
		}
	
		/// <summary>
		/// Shows the battle label when a duel is available. Otherwise it shows the cooldown group
		/// with the remaining time and the diamond price.
		/// </summary>
		void RefreshDuel()
		{
			battleLabel.opacity = _duelAvailable ? 1f : 0f;
			cooldownGroup.opacity = !_duelAvailable ? 1f : 0f;
		
			if (!_duelAvailable)
			{
				cooldownTimer.Set(_chest.secondsToDuel);
				cooldownCost.Set(_chest.diamondsToDuel);
			}
		}
	
		void RefreshPvpSettings()
		{
			var mode = Player.current.duelSettings.matchMode;
			// The localization key is built from the enum name; for example, OnlineOften reads
			// "Duels2Popup.PvpOnlineOften". An asterisk is added when dev pvp mode is on.
			pvpSettingsLabel.text = Localization.GetMessage("Duels2Popup.Pvp" + mode).ToLowerInvariant();
			if (DevToolsScreen.devPvpModeEnabled)
				pvpSettingsLabel.text += "*";
			switch (mode)
			{
				case DuelsMatchingMode.OnlineOnly:
					pvpSettingsLabel.color = CommonUI.current.positiveColor;
					break;
				case DuelsMatchingMode.OnlineOften:
					pvpSettingsLabel.color = CommonUI.current.orangeColor;
					break;
				case DuelsMatchingMode.OnlineRarely:
					pvpSettingsLabel.color = CommonUI.current.negativeColor;
					break;
				default:
					pvpSettingsLabel.color = CommonUI.current.uiDarkColor;
					break;
			}
		}

		void OnBattleNewTap(PPButtonBase obj)
		{
			if (_config == null || _matchingPopup)
				return; // еще не загружен список лидерборда или открыто окно
		
			// During a cooldown the player is asked first, and confirming goes through the same
			// TryStartBattle path.
			if (!_duelAvailable)
			{
				PromptPopup p = PromptPopup.Create(Localization.GetMessage("Duels2Popup.SpeedWaiting"), 1f, 1f);
				p.onResult = pp => {
					if (pp.result == PromptPopupResult.Yes)
					{
						TryStartBattle();
					}
				};
			}
			else
			{
				TryStartBattle();
			}
		}

		void TryStartBattle()
		{
			// When PrepareDuel returns false, the not-enough-diamonds shop prompt opens instead of
			// the start popup.
			if (!_chest.PrepareDuel())
			{
				DiamondShopPopup.ShowNotEnough();
				return;
			}
			RefreshDuel();
			DuelStartPopup popup = (DuelStartPopup) Spawn(duelStartPopupPrototype);
			// Trim is hidden when the settings button no longer exists.
			popup.hideTrim = !(bool)pvpSettingsButton;
			popup.needFullArmy = Player.current.cache.vars.needFullArmy;
			popup.leadership = _leadership;
			popup.onStart = () => {
				// The matching popup uses the saved trim leadership. Its consume callback spends
				// the duel through chestDuels with the given cooldown, and saves the player only
				// if that succeeds.
				_matchingPopup = PvpMatchingPopup.Create(new DuelsMatching(Player.current.duelSettings.pvpTrimLeadership, null, null, false, null, false));
				Player.current.onlineArenaBattle = false;
				_matchingPopup.onConsumeDuel = cooldown => {
					if (!Player.current.chestDuels.ConsumeDuel(cooldown))
						return false;
					SaveManager.current.Save(Player.current, false);
					return true;
				};
			};
		}
	}
}
