/*
 * Offers a hero skin named by "id". Apply adds the skin's faction and then the skin to the current
 * player, and the offer stays buyable only until the player owns the skin. The icon is an animated
 * clip rather than a sprite.
 */
using UnityEngine;
using System.Collections;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using RalteNex;

public class ComplexBundleSkin : ComplexBundleType
{
    public const string TypeId = "skin";

    SkinMetadata _skin;

    public ComplexBundleSkin(){}

    public override string id { get { return _skin.className;} }
    public override string title { get { return Localization.GetMessage("ComplexBundleSkin.Skin"); } }
    public override bool hasHint { get { return true; } }

    protected override bool LoadData(int offerId, int baseOfferId, JObject obj)
    {
        if(null == obj)
        {
            return false;
        }

        string id = obj.String("id");
        if(string.IsNullOrEmpty(id) || (null == (_skin = SkinMetadata.Find(id))))
        {
            return false;
        }

        return true;
    }

    public override void WriteData(JObject obj)
    {
        obj["id"] = _skin.className;
    }

    public override void SetIcon(PPSprite sprite, FTRuntime.SwfClip clip, Material material)
    {
        // Hides the sprite and shows the clip's parent, then assigns the idle animation of the
        // "battle" skin with this class name.
        sprite.gameObject.SetActive(false);
        clip.transform.parent.gameObject.SetActive(true);
        clip.clip = Skin.Find("battle", _skin.className).idleAnimation;
    }

    public override IEnumerator Apply(GameCost? cost, ValueRef<bool> flag, int offerId)
    {
        // Adds the faction, passing true as the extra argument, before adding the skin.
        Player.current.AddFaction(_skin.faction, true);
        Player.current.AddSkin(_skin);
        flag.Value = true;
        yield break;
    }

    public override GameCost? GetPreferredCost(GameCurrency currency)
    {
        // Uses _skin's boolean conversion: a failed check gives null, otherwise the skin's own
        // cost is returned for any currency.
        return _skin ? (GameCost?)_skin.cost : null;
    }

    public override JObject Log()
    {
        JObject logInfo = new JObject(2);
        // Logs only the id, with no amount key.
        logInfo.Add("id", _skin.className);
        return logInfo;
    }

    public override void SetHint()
    {
        // The faction enum serves as an index into Tables.Factions to get the nominative title
        // inserted into the localized text.
        AlertPopup.Create(string.Format(Localization.GetMessage("ComplexBundleSkin.HeroSkin"), Tables.Factions[(int)_skin.faction].GetTitleNominative()));
    }

    public override bool isAvailableBuy
    {
        get
        {
            // Becomes false once the player owns the skin, and unavailableText then reports it as
            // bought.
            return !Player.current.HasSkin(_skin);
        }
    }

    public override string unavailableText
    {
        get
        {
            return Localization.GetMessage("ComplexBundleSkin.Bought");
        }
    }
}
