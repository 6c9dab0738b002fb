/*
 * One icon and value label pair, used as a slot in the accessory popup's row; Configure plays the
 * named sprite and sets the text.
 */
using RalteNex;
using UnityEngine;


public class ItemInfoPopupKind : MonoBehaviour
{
	public PPSprite icon;
	public PPTextMesh value;

	public PPOpacityController opacityController;

	public void Configure(string icon, string value)
	{
		this.icon.Play(icon);
		this.value.text = value;
	}

	public void ChangeBundle(PPSpriteBundle bundle)
	{
		this.icon.ChangeBundle(bundle);
	}

	public void ChangeScale(Vector2 scale)
	{
		this.icon.scale = scale;
	}
}
