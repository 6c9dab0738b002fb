using UnityEngine;

// A language of the languages popup: its flag and its name in that language.
public class LanguageSlot : MonoBehaviour
{
	public PPOpacityController opacityController;
	public PPSprite flag;
	public PPTextMesh title;

	public void Configure(string code, string flagSprite, string title)
	{
		flag.Play(flagSprite);
		this.title.text = title;
	}
}
