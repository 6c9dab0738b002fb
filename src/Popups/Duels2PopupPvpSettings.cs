/*
 * Lets the player pick one of three online matching modes; each button reports its mode through
 * onPick and then closes the popup. When goldFactor is not 1, a note shows it. A whole number is
 * written as an integer with a word form declined for that number, while other values use up to
 * two decimals, such as 1.5, with the Common.Once2 form.
 */
using System;
using BravelandOnline.Core;
using RalteNex;
using RalteNex.Wrapped;
using UnityEngine;

public class Duels2PopupPvpSettings : Popup
{
    public PPSpriteButton closeButton;
    public PPSpriteButton onlyButton;
    public PPSpriteButton oftenButton;
    public PPSpriteButton rarelyButton;
    public PPTextMesh note;
    public float goldFactor = 1f;
    public Action<DuelsMatchingMode> onPick;

    protected override void OnConfigure ()
    {
        if (Math.Abs(goldFactor - 1f) > Mathf.Epsilon) {
            string fstr;
            string str2;
            // Values within Epsilon of an integer, such as 2.0, count as whole numbers.
            if (Mathf.Abs(this.goldFactor - Mathf.Round(this.goldFactor)) < Mathf.Epsilon) {
                int v = Mathf.RoundToInt(this.goldFactor);
                str2 = PPText.Decline(v, Localization.GetMessage("Common.Once"), Localization.GetMessage("Common.Once2"), Localization.GetMessage("Common.OnceMany"));
                fstr = v.ToString();
            }
            else {
                fstr = this.goldFactor.ToString("0.##", Tables.NumberFormat);
                str2 = Localization.GetMessage("Common.Once2");
            }
            this.note.text = Localization.GetMessageFormat("Duels2Popup.PvpSettingsNote", new object[] { fstr, str2 });
        }
        this.closeButton.Tap = new Action<PPButtonBase>(this.CloseHandler);
        this.onlyButton.Tap = b => {
            if (this.onPick != null) {
                this.onPick(DuelsMatchingMode.OnlineOnly);
            }
            this.Close();
        };
        this.oftenButton.Tap = b => {
            if (this.onPick != null) {
                this.onPick(DuelsMatchingMode.OnlineOften);
            }
            this.Close();
        };
        this.rarelyButton.Tap = b => {
            if (this.onPick != null) {
                this.onPick(DuelsMatchingMode.OnlineRarely);
            }
            this.Close();
        };
    }

    /// <summary>
    /// Clears the caller's callback on close so the popup holds no reference to it afterwards.
    /// </summary>
    protected override void OnClose()
    {
        base.OnClose();
        onPick = null;
    }
}
