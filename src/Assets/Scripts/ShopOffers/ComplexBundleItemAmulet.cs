/*
 * Offers an amulet at a level read from the "level" key. The level controls the title, the icon
 * sprite, the hint popup and the number of copies that Apply grants through GetAmountWoodAmulet.
 * No price is given here, since GetPreferredCost returns null.
 */
using UnityEngine;
using System.Collections;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using RalteNex;

public class ComplexBundleItemAmulet : ComplexBundleType
{
    public const string TypeId = "itemAmulet";

    ItemAmulet _amulet;
    int _level;

    public ComplexBundleItemAmulet(){}

    public override string id { get { return _amulet.className;} }
    public override string title { get { return _amulet.GetTitle(null, _level); } }
    public override bool hasHint { get { return true; } }

    protected override bool LoadData(int offerId, int baseOfferId, JObject obj)
    {
        if(null == obj)
        {
            return false;
        }

        string amuletClassName = obj.String("id");
        _level = obj.Int("level");
        // The item found must also be an ItemAmulet; any other kind of item makes the cast give
        // null and fails the load.
        if(string.IsNullOrEmpty(amuletClassName) || (null == (_amulet = Item.Find(amuletClassName) as ItemAmulet)))
        {
            return false;
        }

        // Clamps the level into the index range of Tables.allAmuletKind. For example, with four
        // kinds a level of 7 becomes 3 and a level of -1 becomes 0.
        _level = Mathf.Clamp(_level, 0, Tables.allAmuletKind.Length - 1);
        return true;
    }

    public override void WriteData(JObject obj)
    {
        obj["id"] = id;
        obj["level"] = _level;
    }

    public override void SetIcon(PPSprite sprite, FTRuntime.SwfClip clip, Material material)
    {
        UnitSpriteScaler unitScaler = sprite.transform.GetComponent<UnitSpriteScaler>();
        unitScaler.enabled = true;

        sprite.ChangeBundle(_amulet.iconBundle, _amulet.GetIconSprite(null, _level));
    }

    public override IEnumerator Apply(GameCost? cost, ValueRef<bool> flag, int offerId)
    {
        // The count passed to AddItem comes from the level, not a fixed 1.
        Player.current.AddItem(_amulet, ItemAmulet.GetAmountWoodAmulet(_level));
        flag.Value = true;
        yield break;
    }

    public override GameCost? GetPreferredCost(GameCurrency currency)
    {
        return null;
    }

    public override JObject Log()
    {
        // Capacity 3 matches the three keys added below.
        JObject logInfo = new JObject(3);
        logInfo.Add("id", id);
        logInfo.Add("level", _level);
        logInfo.Add("amount", 1);
        return logInfo;
    }

    public override void SetHint()
    {
        CommonUI.current.MakeItemAccessoryInfoPopup(null, _amulet, _level, false);
    }
}
