/*
 * Startup and re-login flow for the loader scene. TryLogin, InitializeGame and Restart store their
 * intent in static fields and load this scene. Start then reads and clears those fields, waits for
 * the player, loads the local save and fetches the remote config. From there it goes to the update
 * screen, continues a saved session, runs a plain login, or opens the lobby. Network-type config
 * errors count as offline, which lets a usable save continue without fresh config.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.SceneManagement;

using RalteNex;
using RalteNex.GooglePlay;
using BravelandOnline.Core;

namespace BravelandOnline {
	public class LoaderScreen : MonoBehaviour {
		public PPBackgroundArea background;

		private static string s_sceneToReturn;
		private static bool s_initializeOnly;
		private static bool s_restart;

		void Awake() {
			GlobalSingleton<IapManager>.Initialize();
			Screen.fullScreen = true;
		}

		private IEnumerator Start() {
			// Build.VERSION.SDK_INT is read through JNI; at 16 or below the update_os scene is
			// requested, unless InformOSUpdate has been stored.
			if (!PlayerPrefs.HasKey("InformOSUpdate")) {
				IntPtr versionClass = AndroidJNI.FindClass("android/os/Build$VERSION");
				IntPtr fieldID = AndroidJNI.GetStaticFieldID(versionClass, "SDK_INT", "I");
				int sdkInt = AndroidJNI.GetStaticIntField(versionClass, fieldID);
				if (sdkInt <= 16) {
					Loader.LoadLevel("update_os");
				}
			}
			PlatformConfiguration.Initialize();

			// The statics are copied and cleared at once, so a later load of this scene without a
			// new request runs the default flow.
			string returnTo = s_sceneToReturn;
			s_sceneToReturn = null;
			bool initializeOnly = s_initializeOnly;
			s_initializeOnly = false;
			bool restart = s_restart;
			s_restart = false;

			Loader.FinishLoading();
			LobbyScreen.error = null;
			CityScreen.isStartGame = true;
			// On restart, a loaded player first runs its restart coroutine step by step, and then
			// GameConfig is reset.
			if (restart) {
				if (Player.current.isLoaded) {
					var restartOperation = Player.current.Restart();
					while (restartOperation.MoveNext()) {
						yield return restartOperation.Current;
					}
				}
				GameConfig.Restart();
			}
			while (!Player.current.isLoaded) {
				yield return null;
			}
			PlatformExtrasManager.Initialize();
			RegisterProvider.Initialize();
			PlatformExtrasManager.current.LogLaunchGame();
			ISaveManagerLoadResult saveData = SaveManager.current.Load();
			// first load save, to display loader screen only in necessary cases
			while (!saveData.IsCompleted) yield return null;
			// A save counts only if loading succeeded and it has data and a non-blank session
			// token; otherwise saveData becomes null and the fresh-login path is used.
			if (!saveData.IsSuccessful || PPText.IsNullOrWhiteSpace(saveData.SessionToken) || !saveData.HasData) {
				saveData = null;
			}
			PlatformExtrasManager.current.SignInSilently();
			// now check config
			bool isOffline = false;
			using (var request = Remote.current.GetConfig()) {
				while (request.status == RemoteRequestStatus.Working) yield return null;
				if (request.status == RemoteRequestStatus.Error) {
					// but if game config request throws network error, continue with previous results
					if (request.error.code == "http_error" ||
					    request.error.code == "invalid_response" ||
					    request.error.code == "server_error" ||
					    request.error.code == "maintenance")
					{
						isOffline = true;
					}
					// With a usable save, an offline-type error falls through to continuing that
					// save. Any other error, or no save, leads to update_game, unless this is
					// InitializeGame with a scene to return to.
					if (saveData != null && isOffline) {
						// go in game
					} else if (!initializeOnly || string.IsNullOrEmpty(returnTo)) {
						UpdateGameScreen.status = request.error.code == "maintenance" ? UpdateGameScreenStatus.ServerMaintenance : UpdateGameScreenStatus.ServerOffline;
						SceneManager.LoadScene("update_game");
						yield break;
					}
				} else {
					GameConfig.Load(request.result);
					// An update is needed when 17 is absent from the server's API versions or this
					// client is older than the server minimum. If every server version is below
					// 17, the status is maintenance; an empty list counts too, since the maximum
					// stays -1. Otherwise an update is offered.
					if (Array.IndexOf(GameConfig.serverApiVersions, 17) < 0 ||
					    GameConfig.clientVersion < GameConfig.serverMinClientVersion
					) {
						if (!initializeOnly || string.IsNullOrEmpty(returnTo)) {
							int maximal = -1;
							for (int i = 0; i < GameConfig.serverApiVersions.Length; ++i) {
								maximal = Mathf.Max(GameConfig.serverApiVersions[i], maximal);
							}
							UpdateGameScreen.status = 17 > maximal ? UpdateGameScreenStatus.ServerMaintenance : UpdateGameScreenStatus.UpdateAvailable;
							SceneManager.LoadScene("update_game");
							yield break;
						}
					}
				}
			}
			if (saveData != null) {
				// The session is continued when the config was unavailable or CheckImportant
				// holds. isOffline is cleared because from here on only this request's outcome
				// matters.
				if (isOffline || saveData.CheckImportant()) {
					isOffline = false;
					using (var request = Remote.current.ContinueGame(saveData.SessionToken)) {
						while (request.status == RemoteRequestStatus.Working) yield return null;
						// Success short-circuits before request.error is read; the same
						// offline-type errors still log in from the local save.
						if (request.status == RemoteRequestStatus.Success ||
							(request.error.code == "http_error" ||
								request.error.code == "invalid_response" ||
								request.error.code == "server_error" ||
								request.error.code == "maintenance"
							)
						) {
							var loginOperation = Player.current.Login(saveData, request);
							while (loginOperation.MoveNext()) {
								yield return loginOperation.Current;
							}
							if (request.status == RemoteRequestStatus.Error) {
								var timeCurrent = DateTime.UtcNow;
								// While offline, a last save more than 432000 seconds (five days)
								// old logs the player out and shows the ExceededOffline status.
								if (Player.current.lastTimeSaveUtc + TimeSpan.FromSeconds(432000d) < timeCurrent) {
									var logoutOperation = Player.current.Logout(RemoveMode.None);
									while (logoutOperation.MoveNext()) {
										yield return null;
									}
									UpdateGameScreen.status = UpdateGameScreenStatus.ExceededOffline;
									SceneManager.LoadScene("update_game");
									yield break;
								}
							}
							if (loginOperation.Result != PlayerLoginResult.OK) {
								var logoutOperation = Player.current.Logout(RemoveMode.None);
								while (logoutOperation.MoveNext()) {
									yield return null;
								}
								LobbyScreen.error = loginOperation.Result == PlayerLoginResult.UpdateRequired? "update_required" : "cant_login";
								SceneManager.LoadScene("lobby");
								yield break;
							}
							Player.current.Save(false);
							SceneManager.LoadScene(!string.IsNullOrEmpty(returnTo) ? returnTo : "main");
						} else if (request.error.code == "not_authenticated") {
							LobbyScreen.error = "not_authenticated";
							SceneManager.LoadScene("lobby");
						} else {
							LobbyScreen.error = "cant_continue";
							SceneManager.LoadScene("lobby");
						}
						yield break;
					}
				}
			}
			// InitializeGame with a return scene goes back there without logging in, unless a
			// session was continued above.
			if (initializeOnly && !string.IsNullOrEmpty(returnTo)) {
				SceneManager.LoadScene(returnTo);
				yield break;
			}
			yield return StartCoroutine(Login(saveData != null? saveData.SessionToken : null));
			// An online player goes to the return scene (or main) if registered or if a return
			// scene exists; everyone else lands in the lobby.
			if (Player.current.isOnline && (Player.current.cache.registerType != RegisterType.None || !string.IsNullOrEmpty(returnTo))) {
				SceneManager.LoadScene(!string.IsNullOrEmpty(returnTo) ? returnTo : "main");
			} else {
				SceneManager.LoadScene("lobby");
			}
		}

		public static void TryLogin() {
			s_sceneToReturn = SceneManager.GetActiveScene().name;
			s_initializeOnly = false;
			s_restart = false;
			SceneManager.LoadScene("loader");
		}

		public static void InitializeGame() {
			s_sceneToReturn = SceneManager.GetActiveScene().name;
			s_initializeOnly = true;
			s_restart = false;
			SceneManager.LoadScene("loader");
		}

		public static void Restart() {
			s_sceneToReturn = null;
			s_initializeOnly = false;
			s_restart = true;
			Loader.LoadLevel("loader");
		}

		private IEnumerator Login(string oldSessionToken) {
			var provider = RegisterProvider.GetRegisterProvider(Player.current.cache.registerType);
			// If the provider isn't initialized, one frame passes before Login is called.
			if (!provider.isInitialized) yield return null;
			var result = provider.Login(this, oldSessionToken);
			while (!result.IsCompleted) {
				yield return null;
			}
		}

		/// <summary>
		/// Recursively assigns the layer to the transform and its whole subtree, visiting children
		/// last to first.
		/// </summary>
		private static void SetLayer(Transform transform, int layer) {
			transform.gameObject.layer = layer;
			for (int i = transform.childCount - 1; i >= 0; --i) {
				SetLayer(transform.GetChild(i), layer);
			}
		}
	}
}
