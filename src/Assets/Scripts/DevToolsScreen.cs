/*
 * Developer settings screen: it lists the developer servers as buttons, with the current one
 * highlighted, and adds a reset-server button. It also shows and saves custom push notification
 * tags and toggles a dev PvP flag kept in PlayerPrefs. Start builds the UI and caches the dev PvP
 * button's colours, which DevPvpTap reuses, so the toggle relies on Start having run first.
 * ResetTap clears the developer flag, server, server keys and tags, then returns to the lobby once
 * the alert is closed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using RalteNex;
using BravelandOnline;

public class DevToolsScreen : MonoBehaviour {
	public Text serverLabel;
	public RectTransform serverButtons;
	public GameObject serverButtonPrototype;
	public InputField tagsInput;
	public Button tagsApply;
	public Button close;
	public Button reset;
	public Button devPvp;
	private Color _normalColor, _selectedColor;

	/// <summary>
	/// Stored only as the presence of a PlayerPrefs key: true writes 1, false deletes the key, and
	/// a missing key reads back as 0, i.e. false.
	/// </summary>
	public static bool devPvpModeEnabled {
		get { return PlayerPrefs.GetInt("DevToolsScreen.DevPvpMode", 0) != 0; }
		set {
			if (value) {
				PlayerPrefs.SetInt("DevToolsScreen.DevPvpMode", 1);
			} else {
				PlayerPrefs.DeleteKey("DevToolsScreen.DevPvpMode");
			}
		}
	}

	private void Start() {
		// The screen is left for the lobby unless a developer server id is stored or
		// Developer.Enabled is non-zero.
		if (!PlayerPrefs.HasKey("Developer.ServerId") && PlayerPrefs.GetInt("Developer.Enabled", 0) == 0) {
			SceneManager.LoadScene("lobby");
			return;
		}
		serverLabel.text = serverLabel.text + " <color=white>" + GameConfig.serverId + "</color>";
		foreach (var serverId in GameServerConfig.GetDeveloperServerList()) {
			var buttonObject = Instantiate(serverButtonPrototype);
			var devButton = buttonObject.AddComponent<DeveloperServerButton>();
			devButton.serverId = serverId;
			var button = buttonObject.GetComponent<Button>();
			// The active server is marked by copying its highlighted colour into its normal
			// colour.
			if (serverId == GameConfig.serverId) {
				var colors = button.colors;
				colors.normalColor = colors.highlightedColor;
				button.colors = colors;
			}
			button.onClick.AddListener(devButton.OnTap);
			buttonObject.GetComponent<RectTransform>().SetParent(serverButtons);
			buttonObject.SetActive(true);
			buttonObject.GetComponentInChildren<Text>().text = serverId;
		}
		// The reset button is cloned from the same prototype but takes the reset field's colours,
		// and is parented last so it follows every server button.
		var resetButtonObject = Instantiate(serverButtonPrototype);
		var resetButton = resetButtonObject.GetComponent<Button>();
		resetButton.colors = reset.colors;
		resetButton.onClick.AddListener(OnResetServerTap);
		resetButtonObject.GetComponent<RectTransform>().SetParent(serverButtons);
		resetButtonObject.SetActive(true);
		resetButtonObject.GetComponentInChildren<Text>().text = Localization.GetMessage("DevToolsScreen.Reset");
		tagsInput.text = GameConfig.customPushNotificationTags ?? string.Empty;

		devPvp.gameObject.SetActive(true);
		var devPvpColors = devPvp.colors;
		_normalColor = devPvpColors.normalColor;
		_selectedColor = devPvpColors.highlightedColor;
		if (devPvpModeEnabled) {
			devPvpColors.normalColor = _selectedColor;
		}
		// Highlighted is forced equal to normal so hovering doesn't hide whether the mode is on;
		// DevPvpTap repeats this after each toggle.
		devPvpColors.highlightedColor = devPvpColors.normalColor;
		devPvp.colors = devPvpColors;

		Loader.FinishLoading().Hide();
	}

	private void OnResetServerTap() {
		// The alert appears only when SetServer reports true.
		if (GameConfig.SetServer(null)) {
			AlertPopup.Create(Localization.GetMessage("DevToolsScreen.SettingsAfterReload"));
		}
	}

	public void DevPvpTap() {
		devPvpModeEnabled = !devPvpModeEnabled;
		var devPvpColors = devPvp.colors;
		devPvpColors.normalColor = devPvpModeEnabled ? _selectedColor : _normalColor;
		devPvpColors.highlightedColor = devPvpColors.normalColor;
		devPvp.colors = devPvpColors;
	}

	public void CloseTap() {
		Loader.LoadLevel("lobby");
	}

	public void ResetTap() {
		if (PlayerPrefs.HasKey("Developer.Enabled")) {
			PlayerPrefs.DeleteKey("Developer.Enabled");
			PlayerPrefs.Save();
		}
		GameConfig.SetServer(null);
		GameServerConfig.SetServerKeys(null);
		GameConfig.customPushNotificationTags = null;
		tagsInput.text = string.Empty;

		AlertPopup.Create(Localization.GetMessage("DevToolsScreen.SettingsAfterReload")).onClose = delegate {
			Loader.LoadLevel("lobby");
		};
	}

	public void SetTags() {
		GameConfig.customPushNotificationTags = tagsInput.text;
	}
}
