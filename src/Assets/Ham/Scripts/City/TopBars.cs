using BravelandOnline;
using UnityEngine;

// The bars along the top of the city screen (gold, diamonds, experience) and their buttons, the settings among them.
public class TopBars : MonoBehaviour
{
	public PPButtonBase settingsButton;
	public SettingsPopup settingsPopupPrototype;

	void Start()
	{
		settingsButton.Tap = b => Popup.Spawn(settingsPopupPrototype);
	}

	public void SetControlsEnabled(bool enabled)
	{
		foreach (PPButtonBase button in GetComponentsInChildren<PPButtonBase>(true))
			button.ShouldReceiveInput = enabled;
	}
}
