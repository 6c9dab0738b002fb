using PPTech;
using UnityEngine;

namespace BravelandOnline
{
    /// <summary>
    /// Class for Credits Popup
    /// </summary>
    public class CreditsPopupBase : Popup
    {
        [SerializeField]
        private PPButtonBase _closeButton;

        /// <summary>
        /// Create Popup 
        /// </summary>
        /// <returns>new Popup</returns>
        public static CreditsPopup Create()
        {
            // The prefab is loaded from Resources on every call. It must carry a CreditsPopup, or
            // the cast throws InvalidCastException.
            var popup = (CreditsPopup)Spawn(Resources.Load<Popup>("Prefabs/CreditsPopup"));
            return popup;
        }
        /// <summary>
        /// Assigns the close handler to the close button
        /// </summary>
        protected override void OnOpen()
        {
            _closeButton.Tap = CloseHandler;
        }
    }
}
