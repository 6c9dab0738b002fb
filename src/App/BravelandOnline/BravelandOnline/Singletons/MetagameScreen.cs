/*
 * Runs the per-frame upkeep of a non-battle screen. It starts a save only while the screen is
 * idle, meaning no popups are open, controls are unlocked and CheckIdle is true. Controls stay
 * locked until that save finishes, and the save status then picks between a time-limit logout, a
 * restart or a session-out logout. It also refreshes status and offers, shows one-off prompts and
 * cheat alerts, and on app pause pushes a save through with a bounded wait. Subclasses supply
 * LockControls and UnlockControls and may narrow idleness through CheckIdle.
 */
using System;
using System.Collections;
using System.Threading;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	public abstract class MetagameScreen : GameScreen
	{
		/// <summary>
		/// Is null when the current screen is a GameScreen of another kind, because the cast uses
		/// as.
		/// </summary>
		public static MetagameScreen current
		{
			get { return GameScreen.current as MetagameScreen; }
		}

		/// <summary>
		/// Non-null from the moment Save starts a save until Update sees it complete, clears it and
		/// unlocks controls.
		/// </summary>
		private ISaveManagerSaveResult _saveResult;
		private LoadingPopup _saveLoadingPopup;

		[NonSerialized]
		private AlertPopup _timeCheatPopup;

		protected bool _prevIdleEffective;

		public bool controlsLocked { get; protected set; }

		public bool isIdleEffective
		{
			get { return PopupBase.popupsCount == 0 && !controlsLocked && CheckIdle(); }
		}

		/// <summary>
		/// Returns true only when a new save was started. With nothing to save it returns false and
		/// a null result. With a save already in flight it returns false but hands back that
		/// pending result. shouldSave is cleared before saving, so any later change sets it again
		/// and leads to another save.
		/// </summary>
		public bool Save(out ISaveManagerSaveResult save, bool createLoadingPopup = true)
		{
			var player = Player.current;

			if (!player.shouldSave)
			{
				save = null;
				return false;
			}

			if (_saveResult != null)
			{
				save = _saveResult;
				return false;
			}

			player.shouldSave = false;
			save = _saveResult = SaveManager.current.Save(player, false);

			if (createLoadingPopup && !_saveLoadingPopup)
			{
				_saveLoadingPopup = LoadingPopup.Create(Localization.GetMessage("Screen.Saving"), 1f, 1f);
			}

			LockControls();
			return true;
		}

        protected abstract void UnlockControls();
		protected abstract void LockControls();

		protected virtual IEnumerator Start()
		{
			Player.current.offers.RefreshOffers();

			Screen.sleepTimeout = SleepTimeout.SystemSetting;

			IapManager.current.Activate();

			// While a resolution change awaits confirmation, Yes keeps it and any other result
			// reverts it.
			if (ChangeResolutionScreen.shouldConfirm)
			{
				PromptPopup.Create(Localization.GetMessage("Screen.KeepDisplayMode"), 1f, 1f).onResult = pop =>
				{
					if (pop.result == PromptPopupResult.Yes)
						ChangeResolutionScreen.Confirm();
					else
						ChangeResolutionScreen.Revert();
				};
			}
            return null;
        }

		protected virtual void Update()
		{
			var player = Player.current;
			var sessionOut = false;
			var invalidVersion = false;
			var exceedTimeOffline = false;

			// The flag is cleared before the request, so one refresh is sent per raised flag
			// rather than one every frame; factions refresh only on success.
			if (player.refreshStatus && player.isLoaded && player.hasContent && player.isOnline)
			{
				player.refreshStatus = false;
				Remote.current.RefreshStatus().OnCompleted(r =>
				{
					if (r.status == RemoteRequestStatus.Success)
					{
						Player.current.RefreshFactions();
					}
				});
			}

			if (isIdleEffective)
			{
				// The registration prompt is checked only on the frame idleness begins, and the
				// variable is removed before the prompt opens, so it appears at most once.
				if (!_prevIdleEffective)
				{
					_prevIdleEffective = true;

					if (player.variables.ContainsKey("offerRegistration") &&
						player.variables.Bool("offerRegistration") &&
						player.cache.registerType == RegisterType.Passive)
					{
						player.variables.Remove("offerRegistration");

						PromptPopup.Create(Localization.GetMessage("Screen.RegisterForPurchase"), 1f, 1f).onResult = pop =>
						{
							if (pop.result == PromptPopupResult.Yes)
							{
								LobbyScreen.sOfferRegistration = true;
								Loader.LoadLevel("lobby");
							}
						};
					}
				}

				// A stored session token without authentication is treated as a lost session.
				if (!Remote.current.isAuthenticated && !string.IsNullOrEmpty(Remote.current.remoteSessionToken))
				{
					sessionOut = true;
				}

				if (player.shouldSave && _saveResult == null)
				{
					// After a failed save, automatic saving waits saveCooldown seconds; with a 30
					// second cooldown and a failure at time T, the next attempt can start only
					// after T plus 30 seconds.
					if (SaveManager.current.lastFailedSave.AddSeconds(GameConfig.saveCooldown) < DateTime.UtcNow)
					{
						ISaveManagerSaveResult save;
						Save(out save);
					}
				}

				if (player.offers.shouldCheck)
				{
					player.offers.RefreshOffers();
				}
			}
			else
			{
				_prevIdleEffective = false;
			}

			// Completion is polled whether or not the screen is idle, so a pending save is
			// finished and controls unlocked even while a popup is open.
			if (_saveResult != null && _saveResult.IsCompleted)
			{
				if (_saveLoadingPopup)
				{
					_saveLoadingPopup.Close();
					_saveLoadingPopup = null;
				}

				switch (_saveResult.Status)
				{
					case SaveManagerSaveResultStatus.ExceedTimeOffline:
						exceedTimeOffline = true;
						break;

					case SaveManagerSaveResultStatus.NotAuthenticated:
						sessionOut = true;
						break;

					case SaveManagerSaveResultStatus.InvalidVersion:
						invalidVersion = true;
						break;

					// Both a remote error and success force a restart when the game config is not
					// set up.
					case SaveManagerSaveResultStatus.RemoteError:
					case SaveManagerSaveResultStatus.OK:
						if (!GameConfig.isConfigured)
						{
							invalidVersion = true;
						}
						break;
				}

				_saveResult = null;
                UnlockControls();
            }

            // Only one outcome is handled per frame, in this priority: time limit, then invalid
            // version, then session out; each locks controls before its popup or restart.
            if (exceedTimeOffline)
			{
				LockControls();

				AlertPopup.Create(Localization.GetMessage("Screen.TimeLimit")).onClose = pop =>
				{
					LobbyScreen.Logout(RemoveMode.None, null);
				};
			}
			else if (invalidVersion)
			{
				LockControls();
				LoaderScreen.Restart();
			}
			else if (sessionOut)
			{
				LockControls();

				AlertPopup.Create(Localization.GetMessage("LobbyScreen.AnotherDeviceEnter")).onClose = pop =>
				{
					LobbyScreen.Logout(RemoveMode.SaveDelete, null);
				};
			}

			// The alert is shown only while none is open, but every grabbed log is recorded and
			// followed by a Save call.
			JObject timeCheatLog = PlatformExtrasManager.current.GrabTimeChangedLog();
			if (timeCheatLog != null)
			{
				if (!_timeCheatPopup)
				{
					_timeCheatPopup = AlertPopup.Create(Localization.GetMessage("Screen.CheatAndBlock"));
					_timeCheatPopup.onClose = pop =>
					{
						// The field is cleared only if this screen still exists and still points
						// to this popup, so a newer popup's reference is kept.
						if (this && _timeCheatPopup == pop)
						{
							_timeCheatPopup = null;
						}
					};
				}

				Player.current.LogAction("cheat.time", timeCheatLog);
				Player.current.Save(false);
			}

			if (player.isCheatMana)
			{
				player.isCheatMana = false;
				AlertPopup.Create(Localization.GetMessage("Screen.CheatMana"));
			}

			player.PingParcels();
		}

		/// <summary>
		/// On pause, the save is pushed through on this thread by stepping the detached save
		/// process with 100 ms sleeps, for at most 100 steps or about 10 seconds, stopping early
		/// when the save completes or the process ends.
		/// </summary>
		protected void OnApplicationPause(bool paused)
		{
			if (paused && Player.current.shouldSave)
			{
				Player.current.shouldSave = false;
				var save = SaveManager.current.Save(Player.current, false);

				if (!save.IsCompleted)
				{
					var process = SaveManager.current.DetachProcess();

					for (var i = 0; process.MoveNext() && !save.IsCompleted && i < 100; i++)
					{
						Debug.Log(save.Status);
						Thread.Sleep(100);
					}

					if (save.IsCompleted)
					{
						Debug.Log("Successful Save: " + save.Status);
					}
					else
					{
						Debug.Log("Error Save" + save.Status);
					}
				}
			}
		}

		/// <summary>
		/// Subclasses override this to add their own conditions to isIdleEffective.
		/// </summary>
		protected virtual bool CheckIdle()
		{
			return true;
		}

	}
}
