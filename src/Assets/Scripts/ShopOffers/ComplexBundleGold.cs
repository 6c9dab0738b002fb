/*
 * Grants gold from the "amount" key and prices it in diamonds using a fixed table of gold amounts
 * and their diamond costs. An exact match in the table uses that row's cost. Any other amount is
 * priced at the rate of the largest row below it, or at the first row's rate when no row is below.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BravelandOnline.Core;
using LitJson;
using RalteNex;

public class ComplexBundleGold : ComplexBundleType
{
    public const string TypeId = "gold";

    /// <summary>
    /// Rows are in ascending order of gold amount, and the search in GetPreferredCost relies on
    /// that order.
    /// </summary>
    readonly KeyValuePair<int,int>[] CostDiamonds = new [] 
    {
        new KeyValuePair<int,int>(10000, 70),
        new KeyValuePair<int,int>(25000, 170),
        new KeyValuePair<int,int>(75000, 450),
        new KeyValuePair<int,int>(200000, 1000),
        new KeyValuePair<int,int>(500000, 2000)
    };

    int _amount;

    public ComplexBundleGold(){}

    public override string id { get { return TypeId;} }
    public override string title { get { return Localization.GetMessage("ComplexBundleGold.Gold"); } }
    public override bool hasHint { get { return false; } }

    protected override bool LoadData(int offerId, int baseOfferId, JObject obj)
    {
        if(null == obj)
        {
            return false;
        }

        _amount = obj.Int("amount");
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
        unitScaler.enabled = false;

        sprite.Play("coin");
    }

    public override bool SetCountText(PPTextMesh text)
    {
        text.opacity = 1.0f;
        text.text = _amount.ToString();
        return true;
    }

    public override IEnumerator Apply(GameCost? cost, ValueRef<bool> flag, int offerId)
    {
        Player.current.AddGold(_amount);
        flag.Value = true;
        yield break;
    }

    public override GameCost? GetPreferredCost(GameCurrency currency)
    {
        // Starts at the first row, so amounts below every key are priced at that row's rate.
        int diamondsIndex = 0;
        for(int p = 0; p < CostDiamonds.Length; ++p)
        {
            if(_amount == CostDiamonds[p].Key)
            {
                return new GameCost(GameCurrency.Diamonds, CostDiamonds[p].Value);
            }
            else if(_amount > CostDiamonds[p].Key)
            {
                // Keeps the last row whose gold amount is below _amount, which is the largest
                // smaller row given the ascending order.
                diamondsIndex = p;
            }
        }

        // Example: 50000 gold passes 10000 and 25000 and stops short of 75000, so the cost is
        // 50000 * 170 / 25000 = 340. 5000 gold uses the first row, giving 5000 * 70 / 10000 = 35.
        // Multiplying as long keeps large amounts such as 2000000 * 2000 from overflowing int
        // before the division.
        return new GameCost(GameCurrency.Diamonds, (int)((long)_amount * CostDiamonds[diamondsIndex].Value / CostDiamonds[diamondsIndex].Key));
    }

    public override JObject Log()
    {
        JObject logInfo = new JObject(2);
        logInfo.Add("id", id);
        logInfo.Add("amount", _amount);
        return logInfo;
    }
}
