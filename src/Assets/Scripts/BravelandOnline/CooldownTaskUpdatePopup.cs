/*
 * Tells the player whether their task can be changed yet. While the cooldown lasts, the popup
 * counts it down every frame, and when it reaches zero it switches the text and hides the timer.
 */
using BravelandOnline.Core;
using RalteNex;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CooldownTaskUpdatePopup : Popup 
{
	public PPTextMesh text;
	public PPTextMesh time;
	public PPOpacityController opacityTimer;
	public PPButtonBase okButton;
	[System.NonSerialized]
	public int numTask;
	IEnumerator _timeCorountine;
    protected override void OnConfigure()
    {
        base.OnConfigure();
		if(GlobalSingleton<Player>.current.tasks.secondsToChange>0)
		{
			text.text = Localization.GetMessage("CooldownTaskUpdatePopup.ChangeTask");
			// The null check keeps a repeated configure from starting a second countdown.
			if(_timeCorountine == null)
			{
				opacityTimer.opacity = 1;
            	StartCoroutine(_timeCorountine = TimeCoroutine());
			}
		}	
		else
		{
			text.text = Localization.GetMessage("CooldownTaskUpdatePopup.UpdateTask");
			opacityTimer.opacity = 0;
		}
		

		okButton.Tap = CloseHandler;
    }

	IEnumerator TimeCoroutine()
	{
		while(true)
		{
			// Rounding means that 0.4 seconds left already counts as finished.
			int sec = Mathf.RoundToInt(GlobalSingleton<Player>.current.tasks.secondsToChange);
			if(sec <= 0)
			{
				_timeCorountine = null;
				text.text = Localization.GetMessage("CooldownTaskUpdatePopup.UpdateTask");
				opacityTimer.opacity = 0;
				yield break;
			}
			time.text = Utilities.MakeTime(sec);
			yield return null;
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Stops the countdown if the popup is destroyed before it ends.
		if(_timeCorountine != null)
			StopCoroutine(_timeCorountine);
	}
}
