/*
 * Opens the hero popup when a button component on the same object is tapped; subclasses may
 * override both the Awake wiring and the tap action.
 */
using UnityEngine;

namespace BravelandOnline
{
    public class HeroButton : MonoBehaviour
    {
        protected virtual void Awake()
        {
            var button = GetComponent<PPButtonBase>();
            if (button)
            {
                button.Tap += OnButtonTap;
            }
        }

        protected virtual void OnButtonTap(PPButtonBase button)
        {
            HeroPopup.Spawn();
        }
    }
}
