/*
 * Plays the closing comic: shows frame1 while the loading screen is still up, hides it, then steps
 * through three frames, each with its localized chat lines, and loads nextScene at the end. Each
 * step is yielded, so the next frame waits until the chat has closed.
 */
using System.Collections;
using PPTech;
using Localization = RalteNex.Localization;

public class ComicsScreenFinal : ComicsScreen
{
	public PPTextureBundle frame1;
	public PPTextureBundle frame2;
	public PPTextureBundle frame3;

	public string nextScene;

	IEnumerator Start()
	{
		Loader loader = Loader.FinishLoading();

		yield return SwitchFrame(frame1);
		
		yield return loader.Hide();
		
		ChatBase chat = OpenChat();
		yield return chat.SpeakEmpty(Localization.GetMessage("ComicsScreenFinal.Final1"), 0);
		yield return chat.Close();
		
		yield return SwitchFrame(frame2);

		chat = OpenChat();
		yield return chat.SpeakEmpty(Localization.GetMessage("ComicsScreenFinal.Final2"), 0);
		yield return chat.SpeakEmpty(Localization.GetMessage("ComicsScreenFinal.Final3"), 0);
		yield return chat.Close();
		
		yield return SwitchFrame(frame3);

		chat = OpenChat();
		yield return chat.SpeakEmpty(Localization.GetMessage("ComicsScreenFinal.Final4"), 0);
		yield return chat.SpeakEmpty(Localization.GetMessage("ComicsScreenFinal.Final5"), 0);
		yield return chat.Close();

		Loader.LoadLevel(nextScene);
	}
}
