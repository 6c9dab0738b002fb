/*
 * Library popup whose second button spawns the popup referenced on that button and closes this
 * one; the close button only closes.
 */
using UnityEngine;
using BravelandOnline.Core;
using PPTech;

namespace BravelandOnline
{
    public class SpellsLibraryPopup : Popup
    {
        public PPButtonBase closeButton;
        public PPButtonBase spellsHeroButton;

        protected override void OnConfigure()
        {
            closeButton.Tap = CloseHandler;
            spellsHeroButton.Tap = _=>{ Spawn(_.ObjectReference.GetComponent<Popup>()); Close(); };
        }
    }
}
