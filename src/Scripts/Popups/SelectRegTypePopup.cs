/*
 * Lets the player pick a registration or login provider from a column of buttons built at
 * configure time. OnConfigure clones _vkButton once for each available provider, labels each clone
 * with the provider's text and icon, and stacks them around center. A tap stores the chosen
 * provider, fires onResult once and closes the popup. WaitForResult yields until result leaves
 * Unknown or the popup is destroyed.
 */
using PPTech;
using UnityEngine;
using UnityEngine.UI;
using RalteNex;

namespace BravelandOnline
{
    public class SelectRegTypePopup : Popup
    {
        const int SizeButton = 70;
        const int Indent = 30;

        [SerializeField]
        public PPButtonBase _closeButton;

        [SerializeField]
        public PPButtonBase _vkButton;

        [SerializeField]
        public PPButtonBase _emailButton;

        public PPButtonBase _fbButton;

        public Transform center;

        public PPButtonBase[] button;

        public PPTextMesh title;

        [System.NonSerialized]
        public RegType type;

        public RegisterProvider provider;

        public SNPopupResult result;

        public System.Action<SelectRegTypePopup> onResult { get; set; }

        public SelectRegTypePopup() { }

        protected override void OnOpen()
        {
            result = SNPopupResult.Unknown;
        }

        public YieldInstruction WaitForResult()
        {
            return StartCoroutine(WaitForResultCoroutine());
        }

        private System.Collections.IEnumerator WaitForResultCoroutine()
        {
            // this compares false once the popup is destroyed, which also ends the wait.
            while (this && result == SNPopupResult.Unknown)
                yield return null;
        }

        protected override void OnConfigure()
        {
            _closeButton.Tap = CloseHandler;
            // The title depends on whether the popup is opened for registration or for entering
            // the game.
            if (type == RegType.Register)
                title.text = Localization.GetMessage("SocialPopup.ContentRegisterText0");
            else
                title.text = Localization.GetMessage("SelectRegTypePopup.EnterGame");

            int num = RegisterProvider.GetCountAvailableProvider();

            // The starting height centres the column. With 3 providers, y = 35 * 2 + (2 / 2) * 30
            // = 100, and stepping down by 70 + 30 places the buttons at 100, 0 and -100. (num - 1)
            // / 2 uses integer division.
            Vector2 offset = new Vector2(0, 35 * (num - 1) + (num - 1) / 2 * Indent);

            button = new PPButtonBase[num];

            for (int i = 0; i < num; i++)
            {
                // _vkButton is the template for every provider button.
                button[i] = (PPButtonBase)Instantiate(_vkButton);
                int id = RegisterProvider.GetIdAvailableProvider(i);
                button[i].transform.Find("Text").GetComponent<PPTextMesh>().text = RegisterProvider.GetText(id);

                button[i].transform.Find("Text").Find("Logo").GetComponent<PPSprite>().Play(RegisterProvider.GetIcon(id));
                button[i].gameObject.SetActive(true);
                button[i].transform.AttachTo(center, offset);
                // Index carries the provider id, which the tap handler uses to find the provider
                // for the tapped button.
                button[i].Index = id;

                button[i].Tap = delegate (PPButtonBase b)
                {
                    provider = RegisterProvider.GetRegisterProvider(b.Index);
                    if (onResult != null)
                    {
                        // onResult is cleared before the call, so it fires only once.
                        var oldOnResult = onResult;
                        onResult = null;
                        oldOnResult(this);
                    }
                    Close();
                };

                offset.y -= SizeButton + Indent;
            }
        }
    }
}
