/*
 * Represents one faction's hero card in the tavern: it plays the idle animation of the hero's
 * battle skin and sets the recruit button to one of four states. The state depends on whether the
 * faction is the player's current one, owned and bought, owned but unbought, or not owned. Start
 * draws the card and subscribes to the player's onBuyHero event, which OnDestroy removes, so a
 * purchase refreshes the whole popup. A recruit tap opens the skin shop, buying the hero first
 * when needed.
 */
using UnityEngine;
using FTRuntime;
using BravelandOnline;
using System;
using RalteNex;

namespace BravelandOnline
{
	public class HeroTavernPopupSlot : MonoBehaviour
	{
		public PPOpacityController opacityController;
		public SwfClipController image;
		public PPSpriteButton recruitButton;
    public PPSpriteButton help;
		public PPTextMesh recruitText;
		public PPSprite recruitSprite;
    public ShopSkinPopup shopSkinPopupPrototype;
    public Transform scalerTransform;

		[NonSerialized]
		public HeroTavernPopup popup;
		[NonSerialized]
		public CreatureFaction faction;

    public PPSprite diamond;
    public PPTextMesh buyText;

		public void Refresh ()
		{
			if (faction == CreatureFaction.Unknown)
				return;
			var pl = Core.Player.current;
			var f = pl.GetFaction(faction);
			// An owned faction shows its selected skin; otherwise the faction's "Common" battle
			// skin is looked up by name.
			Skin skin = f != null ? Skin.Find("battle", f.currentSkinId) : Skin.Find("battle", faction.ToString() + "Common");
			this.image.clip.clip = skin != null ? skin.idleAnimation : null;
			this.image.Play(true);
			// Only the listed skin classes get a fixed offset on the scaler, keeping the current y
			// and z unless the entry sets y. Other skins leave the transform as it is.
			var yPos = scalerTransform.localPosition.y;
			var zPos = scalerTransform.localPosition.z;
			if (skin != null) {
				if (skin.className == "KnightsCommon") { scalerTransform.localPosition = new Vector3(-2, yPos, zPos); }
				if (skin.className == "NorthernCommon") { scalerTransform.localPosition = new Vector3(-1, yPos, zPos); }
				if (skin.className == "AcademyPyromancer") { scalerTransform.localPosition = new Vector3(2, yPos, zPos); }
				if (skin.className == "RoguesGentleman") { scalerTransform.localPosition = new Vector3(2, yPos, zPos); }
				if (skin.className == "DemonsCommon") { scalerTransform.localPosition = new Vector3(0, 3, zPos); }
				if (skin.className == "DemonsWhite") { scalerTransform.localPosition = new Vector3(6, 5, zPos); }
				if (skin.className == "DwarfKing") { scalerTransform.localPosition = new Vector3(0, 7, zPos); }
				if (skin.className == "DwarfWorker") { scalerTransform.localPosition = new Vector3(0, 7, zPos); }
				if (skin.className == "DwarfCommon") { scalerTransform.localPosition = new Vector3(0, 5, zPos); }
			}

			// Current faction: no price is shown, the label offers to change skin, and a tap opens
			// the shop.
			if (pl.currentFaction != null && pl.currentFaction.faction == faction)
			{
          diamond.opacity = 0;
          this.recruitText.text = PPText.WrapRich(Localization.GetMessage("HeroTavernPopupSlot.ChangeSkin"), 8);
          this.recruitText.color = CommonUI.current.positiveColor;
          this.buyText.text = string.Empty;
          this.recruitSprite.Play(string.Empty);
          this.recruitButton.Tap = OnRecruitTap;
          this.recruitButton.ShouldReceiveInput = true;
          this.recruitButton.IsEnabled = true;
          recruitButton.keepPressed = false;
			}
      else if (f != null)
      {
        // Bought but not current shows a "pick" label. Unbought shows the diamond icon with its
        // cost and an empty label, and a tap buys first.
        if (f.isBought)
        {
          diamond.opacity = 0;
          this.recruitText.text = Localization.GetMessage("HeroTavernPopupSlot.Pick");
          this.buyText.text = string.Empty;
          this.recruitText.color = CommonUI.current.positiveColor;
          this.recruitSprite.Play(string.Empty);
          this.recruitButton.Tap = OnRecruitTap;
          this.recruitButton.ShouldReceiveInput = true;
          this.recruitButton.IsEnabled = true;
          recruitButton.keepPressed = false;
        }
        else
        {
          diamond.opacity = 1;
          this.buyText.text = f.diamondCost.ToString();
          this.buyText.color = CommonUI.current.uiDarkColor;
          this.recruitText.text = string.Empty;
          this.recruitText.color = CommonUI.current.uiDarkColor;
          this.recruitSprite.Play(string.Empty);
          this.recruitButton.Tap = OnRecruitTap;
          this.recruitButton.ShouldReceiveInput = true;
          this.recruitButton.IsEnabled = true;
          recruitButton.keepPressed = false;
        }
      }
			else
			{
            // Not owned shows the lock sprite and has no handler; the button neither takes input
            // nor looks enabled.
            diamond.opacity = 0;
				this.recruitText.text = string.Empty;
        this.buyText.text = string.Empty;
				this.recruitSprite.Play("lock");
				this.recruitButton.Tap = null;
				this.recruitButton.ShouldReceiveInput = false;
				this.recruitButton.IsEnabled = false;
				recruitButton.keepPressed = false;
			}
		}

		void Start ()
		{
			// The popup must set faction before Start runs. Without it the card logs an error and
			// never subscribes.
			if (faction == CreatureFaction.Unknown) {
				Debug.LogError ("No faction");
				return;
			}
			Refresh ();
			Core.Player.current.onBuyHero.AddListener(this.CallRefresh);
		}


		void OnDestroy ()
		{
			Core.Player.current.onBuyHero.RemoveListener(this.CallRefresh);
		}

    void CallRefresh(Core.Player p)
    {
      // A purchase refreshes every slot through the popup, not only this one. The check skips the
      // call once the popup is destroyed.
      if (popup)
        popup.Refresh();
    }

		void OnRecruitTap (PPButtonBase button)
		{
			// Taps are ignored while the popup holds a lock.
			if (popup.lockCount > 0)
				return;
			Action d = () => {
        var shop = (ShopSkinPopup)Popup.Spawn(shopSkinPopupPrototype);
        shop.faction = faction;
        shop.tavernPopup = popup;
			};
      var p = Core.Player.current;
			var f = p.GetFaction(faction);
			// A bought hero opens the shop at once, and an unbought one hands the same action to
			// BuyHero. A faction the player does not own does nothing.
			if (f != null) {
        if (f.isBought)
        {
          d();
        }
        else
          f.BuyHero(d);
			}
		}
	}
}
