/*
 * Shows one item attribute as an icon sprite with a text value, both set in Configure.
 */
using BravelandOnline.Core;
using UnityEngine;

public class HeroItemsPopupAttribute : MonoBehaviour
{
    public PPSprite icon;
    public PPTextMesh value;
    public PPOpacityController opacityController;

    public void Configure(string icon, string value)
    {
        this.icon.Play(icon);
        this.value.text = value;
    }
}
