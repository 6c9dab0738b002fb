/*
 * Contract shared by the portrait chat and the text-only chat. Callers yield on each returned
 * instruction; Close may return null.
 */
using UnityEngine;

public abstract class ChatBase : MonoBehaviour {

	public abstract YieldInstruction SpeakLeft(string icon, string text, float wait = 0);
	public abstract YieldInstruction SpeakRight(string icon, string text, float wait = 0);
	public abstract YieldInstruction SpeakEmpty(string text, float wait = 0);
	public abstract YieldInstruction Close();

}
