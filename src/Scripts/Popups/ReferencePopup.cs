/*
 * A popup that only closes itself when its close button is tapped.
 */
using UnityEngine;

public class ReferencePopup : Popup
{
	public PPButtonBase closeButton;

	protected override void OnConfigure()
	{
        closeButton.Tap = CloseHandler;
	}
}
