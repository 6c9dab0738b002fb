/*
 * Shows the enchant popup for one player item. Configure fills the static labels from the item's
 * two attributes and its next effect. Loading is gated on the base check and the waitFor object,
 * then requests the enchantment offer from the server and hands its "diamonds" and "gold" sections
 * to the two buttons. After a successful enchant or cooldown reset, a button calls Reopen, which
 * spawns a fresh copy from the prototype while upgrade levels remain and closes this one.
 * Configure has to run before loading, since OnLoad reads item.
 */
using System.Collections;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;

public class HeroItemsEnchantPopup : RemotePopup
{
    public HeroItemsEnchantPopupButton diamondsButton;

    public HeroItemsEnchantPopupButton goldButton;
    public PPTextMesh title;
    public PPTextMesh comment;

    public PPSprite leftSprite;
    public PPTextMesh leftText;
    public PPSprite rightSprite;
    public PPTextMesh rightText;

    public PPTextMesh effectText;
    public PPTextMesh effectDescription;

    public Transform statsTransform;

    /// <summary>
    /// The attribute enum value indexes this array and the entry is appended to bundleText to form
    /// the sprite name; index 2, for example, gives icon_leadership_mages.
    /// </summary>
    string[] attributes = { "archers", "defenders", "mages", "warriors" };
    string bundleText = "icon_leadership_";

    [System.NonSerialized]
    public BravelandOnline.Core.PlayerItemData item;
    [System.NonSerialized]
    private HeroItemsEnchantPopup _prototype;
    private GameObject _waitFor;

	/// <summary>
	/// The prototype is kept so Reopen can clone it, and waitFor is the object whose presence
	/// CheckLoading tests.
	/// </summary>
	public void Configure(BravelandOnline.Core.PlayerItemData item, HeroItemsEnchantPopup prototype, GameObject waitFor)
    {
        this._prototype = prototype;
        this._waitFor = waitFor;
        this.item = item;
        title.text = item.item.GetTitle();
        // Shows the current level against the item's upgradeLevels.
        comment.text = "<color=#3b1803b3>" + string.Format(Localization.GetMessage("ItemInfoPopup.Upgrade"), this.item.level, item.item.upgradeLevels) + "</color>";
        leftSprite.Play(bundleText + attributes[(int)item.item.attributes[0].attribute]);
        rightSprite.Play(bundleText + attributes[(int)item.item.attributes[1].attribute]);
        // Reads attributes[0] and attributes[1], so the item needs at least two attributes.
        leftText.text = "+"+(item.item.attributes[0].GetUpgradeDelta(item.level).ToString());
        rightText.text = "+"+(item.item.attributes[1].GetUpgradeDelta(item.level).ToString());

        int level;
        string effectDescString = item.item.GetNextEffectDescription(item.level, out level);
        string effect = string.Empty;
        // A level of -1 or an empty description means there is no next effect to announce; the
        // stats block is then moved to y 15 to take up the freed space.
        if (level != -1 && !string.IsNullOrEmpty(effectDescString))
        {
            effect = "<color=#3b1803b3>" + string.Format(Localization.GetMessage("HeroItemsEnchantPopup.Ench1"), level) + "</color>";
        }
        else
        {
            statsTransform.localPosition = new UnityEngine.Vector3(statsTransform.localPosition.x, 15, statsTransform.localPosition.z);
        }
        effectText.text = effect;
        effectDescription.text = effectDescString.WrapRich(40);
    }

    protected override bool CheckLoading()
    {
        // Combines the base check with Unity's object truth test on _waitFor, which is false once
        // that object is destroyed or was never set.
        return base.CheckLoading() && _waitFor;
    }

    protected override IEnumerator OnLoad()
    {
        if (item == null)
        {
            Close(Localization.GetMessage("HeroItemsEnchantPopup.Ench2"));
            yield break;
        }

        // The request is polled once per frame and disposed when the block ends.
        using (var r = Remote.current.GetItemEnchantment(item))
        {
            while (r.status == RemoteRequestStatus.Working)
            {
                yield return null;
            }

            // Every non-success status closes the popup with the same localized error.
            if (r.status != RemoteRequestStatus.Success)
            {
                Close(Localization.GetMessage("HeroItemsEnchantPopup.Ench2"));
                yield break;
            }


            ConfigureButton("diamonds", r.result, diamondsButton);
            ConfigureButton("gold", r.result, goldButton);
        }
    }

    protected override void OnFinishLoading()
    {
    }

    /// <summary>
    /// A missing section or an unreadable cost disables the button. Otherwise the button gets the
    /// offer, and its tap starts the button's ProcessCoroutine on this popup.
    /// </summary>
    void ConfigureButton(string name, JObject result, HeroItemsEnchantPopupButton button)
    {
        var json = result.Object(name);
        if (json == null)
        {
            button.SetDisabled();
            return;
        }

        GameCost cost;
        if (!GameCost.TryReadFromJson(json.Object("cost"), out cost))
        {
            button.SetDisabled();
            return;
        }

        
        button.Configure(this, name, item, json, cost);
        button.button.Tap = delegate(PPButtonBase b)
        {
            StartCoroutine(b.GetComponent<HeroItemsEnchantPopupButton>().ProcessCoroutine());
        };
    }

    public void Reopen() {
        // Once the item reaches upgradeLevels no new popup is made and this one just closes. The
        // copy receives this gameObject as its waitFor.
        if (item.level < item.item.upgradeLevels) {
            var popup = Instantiate<HeroItemsEnchantPopup>(_prototype, transform.position, UnityEngine.Quaternion.identity);
            popup.Configure(item, _prototype, gameObject);
            popup.gameObject.SetActive(true);
        }
        Close();
    }
}
