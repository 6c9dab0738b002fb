/*
 * Wires the attached PPButton's tap to platform sign-in, and each frame switches gamesIcon to
 * "play_games_on" while games sign-in is reported.
 */
using UnityEngine;

using BravelandOnline;
using RalteNex;

public class GooglePlayGamesButton : MonoBehaviour {
	public PPSprite gamesIcon;

	void Awake () 
	{
	}

	void Start()
	{
		var buttonSignIn = GetComponent<PPButton>();
		if (buttonSignIn) {
			buttonSignIn.Tap = delegate(PPButtonBase button) {
				PlatformExtrasManager.current.SignIn();
			};
		}
	}
	
	void Update () 
	{
		if (PlatformExtrasManager.current.isSignedGames) {
			gamesIcon.Play("play_games_on");
		}
	}
}
