/*
 * Grants a fixed number of diamonds taken from the "amount" key and also shows that number as the
 * count label. The component supplies no price of its own: GetPreferredCost returns null for every
 * currency.
 */
using UnityEngine;
using System.Collections;
using BravelandOnline.Core;
using LitJson;
using RalteNex;

public class ComplexBundleDiamond : ComplexBundleType
{
    public const string TypeId = "diamond";

    int _amount;

    public ComplexBundleDiamond(){}

    public override string id { get { return TypeId;} }
    public override string title { get { return Localization.GetMessage("ComplexBundleDiamond.Diamonds"); } }
    public override bool hasHint { get { return false; } }

    protected override bool LoadData(int offerId, int baseOfferId, JObject obj)
    {
        if(null == obj)
        {
            return false;
        }

        _amount = obj.Int("amount");
        // A zero, negative or absent amount rejects the component.
        if(_amount <= 0)
        {
            return false;
        }

        return true;
    }

    public override void WriteData(JObject obj)
    {
        obj["amount"] = _amount;
    }

    public override void SetIcon(PPSprite sprite, FTRuntime.SwfClip clip, Material material)
    {
        UnitSpriteScaler unitScaler = sprite.transform.GetComponent<UnitSpriteScaler>();
        // Disables the sprite's UnitSpriteScaler before playing the animation named by TypeId; the
        // component must be present, or accessing enabled throws.
        unitScaler.enabled = false;

        sprite.Play(TypeId);
    }

    public override bool SetCountText(PPTextMesh text)
    {
        text.opacity = 1.0f;
        // Shows the amount fully opaque and returns true so the caller knows a count is displayed.
        text.text = _amount.ToString();
        return true;
    }

    public override IEnumerator Apply(GameCost? cost, ValueRef<bool> flag, int offerId)
    {
        // Tags the grant with "ComplexBundleOffer" and this id as its source.
        Player.current.AddDiamonds(_amount, "ComplexBundleOffer", id);
        flag.Value = true;
        yield break;
    }

    public override GameCost? GetPreferredCost(GameCurrency currency)
    {
        return null;
    }

    public override JObject Log()
    {
        JObject logInfo = new JObject(2);
        logInfo.Add("id", id);
        logInfo.Add("amount", _amount);
        return logInfo;
    }
}
