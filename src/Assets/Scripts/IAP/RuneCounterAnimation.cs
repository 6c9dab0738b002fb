using UnityEngine;

// On the mana gain animation: shows how many runes were gained.
public class RuneCounterAnimation : MonoBehaviour
{
  public PPTextMesh counterText;

  int _delta;

  public int delta
  {
    get { return _delta; }
    set
    {
      _delta = value;
      if (counterText)
      {
        counterText.text = "+" + value;
      }
    }
  }
}
