/*
 * Inserts the amulet upgrade count into the label's existing text, used as a format template, and
 * wires the close button.
 */
#pragma warning disable 649
using FTRuntime;
using RalteNex;
using BravelandOnline.Core;
using UnityEngine;

public class InformationAmuletPopup : Popup {

    public PPButtonBase closeButton;
    public PPTextMesh text;

    protected override void OnConfigure() {
		closeButton.Tap = CloseHandler;

        text.text = string.Format(text.text, Tables.CountAmuletForUpgrade);
    }
}
