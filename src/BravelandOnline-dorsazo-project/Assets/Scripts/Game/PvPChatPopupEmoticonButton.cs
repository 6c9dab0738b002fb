/*
 * Plays the emoticon named by the id minus its first character, looked up in the Emoticons
 * animation set.
 */
using UnityEngine;

public class PvPChatPopupEmoticonButton : MonoBehaviour {
    public FTRuntime.SwfClipController clipController;

    public void SetEmoticonAnim(string id)
    {
        var name = id.Remove(0, 1);
        var anim = CreatureSwf.Find("Emoticons");
        foreach (var animInfo in anim.animations){
            if (animInfo.name.Equals(name))
            {
                clipController.clip.clip = animInfo.asset;
                clipController.Play(true);
                // If no name matches, the controller keeps its current clip.
                return;
            }
        }
    }
}
