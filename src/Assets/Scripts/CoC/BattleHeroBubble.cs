/*
 * Hero speech bubble that holds its text and emoticon objects, draws an editor line at its visual
 * height, and runs a coroutine that requests a UI sound and plays it once the sound manager stops
 * loading.
 */
using System.Collections;
using UnityEngine;
using RalteNex;

public class BattleHeroBubble : MonoBehaviour
{

  public PPTextMesh text;

  public float visualHeight;

  public GameObject textMessageObject;
  public GameObject emoticonMessageObject;

  public FTRuntime.SwfClipController clipController;

  PPSound _sound;

  private void OnDrawGizmosSelected()
  {
    Vector3 position = transform.position;
    Gizmos.DrawLine(position + new Vector3(-10, visualHeight, 0), position + new Vector3(10, visualHeight, 0));
  }

  public IEnumerator PlayBubbleSound(string soundId)
  {
    _sound = GlobalSingleton<PPSoundManager>.current.RequestSound("ui_" + soundId);
    // The wait uses the manager-wide loading flag, so it also lasts through any other sound loads
    // in progress.
    while (GlobalSingleton<PPSoundManager>.current.isLoading)
    {
      yield return null;
    }
    if (_sound != null)
    {
      GlobalSingleton<PPSoundManager>.current.PlaySound(_sound);
    }
  }


}
