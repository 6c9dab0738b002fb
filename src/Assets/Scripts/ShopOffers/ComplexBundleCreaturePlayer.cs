/*
 * Offers a creature picked for the current player rather than one named in the config. LoadData
 * keeps the tuning values from the offer object and passes the whole object to
 * Tables.GetPlayerCreatureBundleSlot, which returns the CreatureMetadata and an amount. WriteData
 * stores those tuning values, not the picked creature, so each load repeats the selection. Once
 * loaded, the icon, grant, pricing, hint and availability members read the player's current stock
 * of the picked unit, just as the single-creature offer does.
 */
using UnityEngine;
using System.Collections;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using RalteNex;

public class ComplexBundleCreaturePlayer : ComplexBundleType
{
    public const string TypeId = "creaturePlayer";

    CreatureMetadata _metadata;
    /// <summary>
    /// Amount returned by the slot selection together with the creature; only Log reports it.
    /// </summary>
    int _amount;

    string _id;
    int _amountMin;
    int _amountMax;
    int _amountNecessary;
    int _weightInStack;
    int _weightReferenceBonus;
    int _incompleteStackFactor;
    int _seed;
    int _throwAmount;
    /// <summary>
    /// The weights array is kept as read so WriteData can put the same array object back.
    /// </summary>
    JArray _weights;

    public ComplexBundleCreaturePlayer(){}

    public override string id { get { return _metadata.className;} }
    public override string title { get { return _metadata.title; } }
    public override bool hasHint { get { return true; } }

    protected override bool LoadData(int offerId, int baseOfferId, JObject obj)
    {
        if(null == obj)
        {
            return false;
        }

        // This class uses these values only in WriteData; the selection call below reads its
        // inputs from obj itself.
        _id = obj.String("id");
        // The second argument of each Int call is the default. A config holding only an id
        // therefore keeps amountMin 1, amountMax 2 and throwAmount 4.
        _amountMin = obj.Int("amountMin", 1);
        _amountMax = obj.Int("amountMax", 2);
        _amountNecessary = obj.Int("amountNecessary", 2);
        _weightInStack = obj.Int("weightInStack", 20);
        _weightReferenceBonus = obj.Int("weightReferenceBonus", 50);
        _incompleteStackFactor = obj.Int("incompleteStackFactor", 3);
        _seed = obj.Int("seed", 10);
        _throwAmount = obj.Int("throwAmount", 4);
        _weights = obj.Array("weights");
        
        // The selection receives the whole offer object and fills _amount through the out
        // parameter; its returned metadata is stored as is.
        CreatureMetadata metadata = Tables.GetPlayerCreatureBundleSlot(out _amount, obj);
        _metadata = metadata;
        return true;
    }

    public override void WriteData(JObject obj)
    {
        // Every tuning value goes back under its original key, so a later LoadData runs the
        // selection again from the same inputs.
        obj["amountMax"] = _amountMax;
        obj["amountMin"] = _amountMin;
        obj["amountNecessary"] = _amountNecessary;
        obj["incompleteStackFactor"] = _incompleteStackFactor;
        obj["id"] = _id;
        obj["weightInStack"] = _weightInStack;
        obj["weightReferenceBonus"] = _weightReferenceBonus;
        obj["seed"] = _seed;
        obj["weights"] = _weights;
        obj["throwAmount"] = _throwAmount;
    }

    public override void SetIcon(PPSprite sprite, FTRuntime.SwfClip clip, Material material)
    {
        sprite.ChangeBundle(_metadata.iconSpriteBundle, _metadata.iconSprite);

        PlayerUnitData playerUnit = Player.current.GetAvaliableUnit(_metadata.className);
        sprite.ChangeMaterial(playerUnit == null ? material : null, true);
    }

    public override IEnumerator Apply(GameCost? cost, ValueRef<bool> flag, int offerId)
    {
        // The faction is added before the unit, and the coroutine completes in its first step.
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
            // The diamond price scales with the held amount, using 0 when none is held; currencies
            // other than gold and diamonds give null.
            return new GameCost(GameCurrency.Diamonds, _metadata.GetCostDiamond(playerUnit == null ? 0 : playerUnit.amount));
        }

        return null;
    }

    public override JObject Log()
    {
        JObject logInfo = new JObject(2);
        logInfo.Add("id", id);
        // Logs the amount produced by the selection rather than a constant.
        logInfo.Add("amount", _amount);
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
            // Requires the player to already hold the picked unit and to be below GetMaxCreatures.
            return (playerUnit != null && (playerUnit.amount < _metadata.GetMaxCreatures()));
        }
    }

    public override string unavailableText
    {
        get
        {
            PlayerUnitData playerUnit = Player.current.GetAvaliableUnit(_metadata.className);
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
            // True only when the player lacks the unit. OnUnavailableBuy then closes the passed
            // popup, if there is one, and opens the shop.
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
