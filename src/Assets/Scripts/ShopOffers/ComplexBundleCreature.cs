/*
 * Offers a single creature unit as one bundle component. LoadData resolves the "id" key into
 * CreatureMetadata, and every other member then reads that metadata. Apply adds the creature's
 * faction and one unit to the current player. The icon, the availability checks and the diamond
 * price all read the player's current stock of that unit through GetAvaliableUnit. Buying is
 * offered only when the player already holds the unit and has fewer than the maximum; otherwise
 * the unavailable path closes the popup and opens the shop.
 */
using UnityEngine;
using System.Collections;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using RalteNex;

public class ComplexBundleCreature : ComplexBundleType
{
    public const string TypeId = "creature";

    CreatureMetadata _metadata;

    public ComplexBundleCreature(){}

    public override string id { get { return _metadata.className;} }
    public override string title { get { return _metadata.title; } }
    public override bool hasHint { get { return true; } }

    /// <summary>
    /// Fails on a null object, a missing or empty id, or an id that CreatureMetadata.Find cannot
    /// resolve. _metadata is assigned inside the condition, so every other member depends on this
    /// returning true first.
    /// </summary>
    protected override bool LoadData(int offerId, int baseOfferId, JObject obj)
    {
        if(null == obj)
        {
            return false;
        }

        string id = obj.String("id");
        if(string.IsNullOrEmpty(id) || (null == (_metadata = CreatureMetadata.Find(id))))
        {
            return false;
        }

        return true;
    }

    public override void WriteData(JObject obj)
    {
        // Writes back className, the same value that LoadData looks up under "id".
        obj["id"] = id;
    }

    public override void SetIcon(PPSprite sprite, FTRuntime.SwfClip clip, Material material)
    {
        sprite.ChangeBundle(_metadata.iconSpriteBundle, _metadata.iconSprite);

        PlayerUnitData playerUnit = Player.current.GetAvaliableUnit(_metadata.className);
        // The supplied material is applied only when the player has no such unit; an owned unit
        // gets null instead.
        sprite.ChangeMaterial(playerUnit == null ? material : null, true);
    }

    public override IEnumerator Apply(GameCost? cost, ValueRef<bool> flag, int offerId)
    {
        // The coroutine finishes within its first step: it adds the faction before the unit and
        // sets flag to report success to the caller.
        Player.current.AddFaction(_metadata.faction);
        Player.current.AddUnits(_metadata, 1);
        flag.Value = true;
        yield break;
    }

    public override GameCost? GetPreferredCost(GameCurrency currency)
    {
        PlayerUnitData playerUnit = Player.current.GetAvaliableUnit(_metadata.className);
        if(currency == GameCurrency.Gold)
        {
            return new GameCost(GameCurrency.Gold, _metadata.GetCurrentCost(1, 1));
        }
        else if(currency == GameCurrency.Diamonds)
        {
            // The diamond price depends on how many of this unit the player holds, with 0 passed
            // when the player has none. Currencies other than gold and diamonds yield null.
            return new GameCost(GameCurrency.Diamonds, _metadata.GetCostDiamond(playerUnit == null ? 0 : playerUnit.amount));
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
        CommonUI.current.MakeUnitInfoPopup(_metadata);
    }

    public override bool isAvailableBuy
    {
        get
        {
            PlayerUnitData playerUnit = Player.current.GetAvaliableUnit(_metadata.className);
            // Needs an existing entry for the unit. Without one, buying is unavailable even though
            // the held amount is effectively zero.
            return (playerUnit != null && (playerUnit.amount < _metadata.GetMaxCreatures()));
        }
    }

    public override string unavailableText
    {
        get
        {
            PlayerUnitData playerUnit = Player.current.GetAvaliableUnit(_metadata.className);
            // The full message appears only when the held amount has reached GetMaxCreatures; a
            // missing unit falls through to the locked message.
            return (playerUnit != null && (_metadata.GetMaxCreatures() <= playerUnit.amount))
                ? Localization.GetMessage("ComplexBundleCreature.Full")
                : Localization.GetMessage("SpellsHeroSlot.ContentLockedSearch0");
        }
    }

    public override bool enabledUnavailableButton
    {
        get
        {
            PlayerUnitData playerUnit = Player.current.GetAvaliableUnit(_metadata.className);
            // True exactly when the player lacks the unit, which pairs with OnUnavailableBuy
            // sending the player to the shop.
            return playerUnit == null;
        }
    }

    public override void OnUnavailableBuy(Popup close)
    {
        if(close)
        {
            close.Close();
        }

        CommonUI.current.MakeShop2Popup();
    }
}
