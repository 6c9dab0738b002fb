/*
 * Base for a hero-popup attribute row: icon, value label, hint button, configuration, refresh and
 * tooltip text.
 */
using UnityEngine;
using BravelandOnline.Core;

public abstract class HeroPopupAttributeBase : MonoBehaviour
{
    public PPSprite icon;
    public PPTextMesh value;

    public PPButtonBase hintButton;

    public abstract void Configure (HeroPopup popup,IPlayerProvider player);
    public abstract void Refresh ();
    
    public abstract string GetTooltip();
}
