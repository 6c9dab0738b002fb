/*
 * Offers a spell scroll chosen by the "id" string. "scroll_premium", "scroll_normal" and
 * "scroll_free" get separate handling in the title, icon, Apply, price and hint. Apply consumes
 * the matching scroll from the current player and shows the resulting chest popup; a null result
 * marks the purchase as failed. LoadData accepts any other non-empty id, which then falls into
 * each switch's default branch, and that branch differs between members.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using RalteNex;

public class ComplexBundleScroll : ComplexBundleType
{
    public const string TypeId = "scroll";

    string _scrollId;

    public ComplexBundleScroll(){}

    public override string id { get { return _scrollId;} }
    public override string title { 
        get
        {
            // Unknown ids get the normal scroll's adjective here, while "scroll_free" has its own
            // case.
            switch(_scrollId)
            {
            case "scroll_premium":
                return Player.current.scrollPremium.GetAdjective();
            case "scroll_free":
                return Player.current.scrollFree.GetAdjective();
            default:
                return Player.current.scrollNormal.GetAdjective();
            }
        }
    }
    public override bool hasHint { get { return true; } }
    /// <summary>
    /// Returns the player's allCountSlice, read live on each access.
    /// </summary>
    public override int dynamicValue { get { return Player.current.allCountSlice; } }

    protected override bool LoadData(int offerId, int baseOfferId, JObject obj)
    {
        if(null == obj)
        {
            return false;
        }

        _scrollId = obj.String("id");
        // Only checks that the id is not empty; it is not matched against the known scroll names.
        if(string.IsNullOrEmpty(_scrollId))
        {
            return false;
        }

        return true;
    }

    public override void WriteData(JObject obj)
    {
        obj["id"] = _scrollId;
    }

    public override void SetIcon(PPSprite sprite, FTRuntime.SwfClip clip, Material material)
    {
        UnitSpriteScaler unitScaler = sprite.transform.GetComponent<UnitSpriteScaler>();
        unitScaler.enabled = false;

        sprite.ChangeBundle(PPSpriteBundle.Load("SpellsPopup"));
        // Premium and normal scrolls use their own book frames and offsets; anything else plays
        // the animation named by TypeId with the normal offset.
        if(_scrollId == "scroll_premium")
        {
            sprite.offset = new Vector2(-2, -6);
            sprite.Play("book_triple");
        }
        else if(_scrollId == "scroll_normal")
        {
            sprite.offset = new Vector2(1, -3);
            sprite.Play("book");
        }
        else
        {
            sprite.offset = new Vector2(1, -3);
            sprite.Play(TypeId);
        }
    }

    public override IEnumerator Apply(GameCost? cost, ValueRef<bool> flag, int offerId)
    {
        List<ChestResult> result = null;
        switch(_scrollId)
        {
        case "scroll_premium":
            result = Player.current.scrollPremium.ConsumeForOffer();
            break;
        case "scroll_normal":
            result = Player.current.scrollNormal.ConsumeForOffer();
            break;
        // Covers "scroll_free" and any unknown id.
        default:
            result = Player.current.scrollFree.ConsumeForOffer();
            break;
        }

        // A null result from ConsumeForOffer sets flag to false and skips the chest popup.
        if(result == null)
        {
            flag.Value = false;
            yield break;
        }

        CommonUI.current.MakeChestResultPopup(result, ChestResultType.Spells);
        flag.Value = true;
    }

    public override GameCost? GetPreferredCost(GameCurrency currency)
    {
        // Normal scrolls cost gold and premium scrolls cost diamonds, whatever currency is
        // requested; free and unknown ids return null.
        switch(_scrollId)
        {
        case "scroll_normal":
            return new GameCost(GameCurrency.Gold, Player.current.scrollNormal.cost);
        case "scroll_premium":
            return new GameCost(GameCurrency.Diamonds, Player.current.scrollPremium.cost);
        }

        return null;
    }

    public override JObject Log()
    {
        JObject logInfo = new JObject(2);
        logInfo.Add("id", id);
        logInfo.Add("amount", 1);
        return logInfo;
    }

    public override void SetHint()
    {
        string text = Localization.GetMessage("ComplexBundleScroll.SpellRandomSet");
        // Fills the localized text's placeholder with 5 for premium, 2 for normal and 1 for free
        // or unknown ids.
        switch(_scrollId)
        {
        case "scroll_premium":
            text = string.Format(text, 5);
            break;
        case "scroll_normal":
            text = string.Format(text, 2);
            break;
        default:
            text = string.Format(text, 1);
            break;
        }
        AlertPopup.Create(text);
    }
}
