/*
 * Offers one unit of an item resource identified by "id". LoadData keeps only the resource's index
 * into Tables.ItemResources, and the id, title, icon name and diamond price are all read back
 * through that index.
 */
using UnityEngine;
using System.Collections;
using BravelandOnline.Core;
using LitJson;
using RalteNex;

public class ComplexBundleItemResource : ComplexBundleType
{
    public const string TypeId = "resource";

    int _resourceIndex;

    public ComplexBundleItemResource(){}

    /// <summary>
    /// Depends on LoadData having stored a valid index.
    /// </summary>
    public override string id { get { return Tables.ItemResources[_resourceIndex].Id;} }
    public override string title { get { return Tables.ItemResources[_resourceIndex].GetTitle(); } }
    public override bool hasHint { get { return false; } }

    protected override bool LoadData(int offerId, int baseOfferId, JObject obj)
    {
        if(null == obj)
        {
            return false;
        }

        string className = obj.String("id");
        // FindItemResourceIndex returns -1 for an unknown id; otherwise the assignment inside the
        // condition stores the found index.
        if(string.IsNullOrEmpty(className)
            || ((_resourceIndex = Tables.FindItemResourceIndex(className)) == -1))
        {
            return false;
        }

        return true;
    }

    public override void WriteData(JObject obj)
    {
        obj["id"] = id;
    }

    public override void SetIcon(PPSprite sprite, FTRuntime.SwfClip clip, Material material)
    {
        UnitSpriteScaler unitScaler = sprite.transform.GetComponent<UnitSpriteScaler>();
        unitScaler.enabled = false;

        // Loads the shared "ItemResources" bundle before playing the resource's icon animation
        // from it.
        sprite.ChangeBundle(PPSpriteBundle.Load("ItemResources"));
        sprite.Play(Tables.ItemResources[_resourceIndex].Icon);
    }

    public override IEnumerator Apply(GameCost? cost, ValueRef<bool> flag, int offerId)
    {
        // Each purchase adds exactly one resource under this offer's id.
        Player.current.AddItemResource(new ItemResource()
            { 
            id = id,
            amount = 1
            });
        flag.Value = true;
        yield break;
    }

    public override GameCost? GetPreferredCost(GameCurrency currency)
    {
        // Always returns a diamond price from the table, whatever currency is requested.
        return new GameCost(GameCurrency.Diamonds, Tables.ItemResources[_resourceIndex].DiamondCost);
    }

    public override JObject Log()
    {
        JObject logInfo = new JObject(2);
        logInfo.Add("id", id);
        logInfo.Add("amount", 1);
        return logInfo;
    }
}
