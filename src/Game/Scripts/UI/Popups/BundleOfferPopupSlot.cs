/*
 * Shows a bundle slot's amount or description in the single bottom label, changing the label's
 * color only when a color is given.
 */
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
    public class BundleOfferPopupSlot : BundleOfferPopupSlotBase
    {
        public PPTextMesh bottomLabel;
        public TextMesh bottomTextMesh;
        
        public override void SetAmount(string value, Color? color)
        {
            bottomLabel.text = value ?? string.Empty;

            if (color != null)
                bottomLabel.color = color.Value;
        }

        public override void SetDescription(string value, Color? color, int hack)
        {
            bottomLabel.text = value ?? string.Empty;

            if (color != null)
                bottomLabel.color = color.Value;

            // Each call with hack equal to 1 under the Russian locale shrinks bottomTextMesh's
            // character size by another 2.
            if (hack == 1 && Localization.currentLocale == SystemLanguage.Russian)
            {
                bottomTextMesh.characterSize -= 2f;
            }
        }
    }    
}
