using UnityEngine;

// The bars along the top of the city screen (gold, diamonds, experience) and their buttons.
public class TopBars : MonoBehaviour
{
	public void SetControlsEnabled(bool enabled)
	{
		foreach (PPButtonBase button in GetComponentsInChildren<PPButtonBase>(true))
			button.ShouldReceiveInput = enabled;
	}
}
