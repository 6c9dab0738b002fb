/*
 * Plays the opening comic in the same way as the closing one: two fixed frames with a chat line
 * each, then a third frame chosen by the player's current faction, one more chat line, and a load
 * of nextScene.
 */
using System.Collections;
using PPTech;
using RalteNex;

public class ComicsScreenStart : ComicsScreen
{
	public PPTextureBundle frame1;
	public PPTextureBundle frame2;
	public PPTextureBundle frame3Warrior;
	public PPTextureBundle frame3Mage;
	public PPTextureBundle frame3Pirate;

	public string nextScene;

	IEnumerator Start()
	{
		Loader loader = Loader.FinishLoading();

		yield return SwitchFrame(frame1);
		
		yield return loader.Hide();
		
		ChatBase chat = OpenChat();
		yield return chat.SpeakEmpty(Localization.GetMessage("Comics.Start.1"), 0);
		yield return chat.Close();
		
		yield return SwitchFrame(frame2);

		chat = OpenChat();
		yield return chat.SpeakEmpty(Localization.GetMessage("Comics.Start.2"), 0);
		yield return chat.Close();
		
		// Knights get frame3Warrior, Northern gets frame3Mage, and any other faction gets
		// frame3Pirate.
		if (GlobalSingleton<BravelandOnline.Core.Player>.current.currentFaction.faction == CreatureFaction.Knights)
			yield return SwitchFrame(frame3Warrior);
		else if (GlobalSingleton<BravelandOnline.Core.Player>.current.currentFaction.faction == CreatureFaction.Northern)
			yield return SwitchFrame(frame3Mage);
		else
			yield return SwitchFrame(frame3Pirate);
		
		chat = OpenChat();
		yield return chat.SpeakEmpty(Localization.GetMessage("Comics.Start.3"), 0);
		yield return chat.Close();

		Loader.LoadLevel(nextScene);
	}
}
