/*
 * Bundle contents that grant one slice of a spell, looked up by class name from the "id" field.
 * LoadData resolves the Spell, and WriteData writes its class name back. Apply adds the spell if
 * the player lacks it and otherwise adds one slice to the existing one. GetPreferredCost always
 * returns null, so ComplexItemOffer's percent-discount price produces no cost for this bundle.
 */
using UnityEngine;
using System.Collections;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using RalteNex;

public class ComplexBundleSpell : ComplexBundleType
{
    public const string TypeId = "spell";

    /// <summary>
    /// Stays null until LoadData succeeds; id, title, SetIcon, Apply and SetHint all dereference
    /// it.
    /// </summary>
    Spell _spell;

    public ComplexBundleSpell()
    {

    }

    public override string id
    {
        get
        {
            return _spell.className;
        }
    }

    public override string title
    {
        get
        {
            return _spell.title;
        }
    }

    public override bool hasHint
    {
        get
        {
            return true;
        }
    }

    protected override bool LoadData(int offerId, int baseOfferId, LitJson.JObject obj)
    {
        if (obj == null)
        {
            return false;
        }

        string id = obj.String("id");
        // Assigns _spell inside the condition. An empty id, or a name that Spell.Find does not
        // resolve, fails the load.
        if (string.IsNullOrEmpty(id) || (_spell = Spell.Find(id)) == null)
        {
            return false;
        }

        return true;
    }

    public override void WriteData(LitJson.JObject obj)
    {
        obj["id"] = id;
    }

    public override void SetIcon(PPSprite sprite, FTRuntime.SwfClip clip, Material material)
    {
        UnitSpriteScaler unitSpriteScaler = sprite.transform.GetComponent<UnitSpriteScaler>();
        unitSpriteScaler.enabled = true;
        sprite.ChangeBundle(_spell.iconSpriteBundle, _spell.iconSprite);        
    }

    public override IEnumerator Apply(GameCost? cost, ValueRef<bool> flag, int offerId)
    {
        // Either branch grants exactly one slice and sets the flag to true; the coroutine ends
        // without yielding.
        var spell = Player.current.GetAvailableSpellNew(_spell.className);
        if (spell == null)
        {
            Player.current.AddSpellNew(_spell.className, 1);
            flag.Value = true;
        }
        else
        {
            spell.UpdateSlice(1);
            flag.Value = true;
        }
        yield break;
    }

    public override GameCost? GetPreferredCost(GameCurrency currency)
    {
        return null;
    }

    public override LitJson.JObject Log()
    {
        LitJson.JObject logData = new LitJson.JObject(2);
        logData.Add("id", id);
        // The logged slice count matches the single slice that Apply grants.
        logData.Add("slice", 1);
        return logData;
    }

    public override void SetHint()
    {
        // The required-level line is always formatted with level 1.
        CommonUI.current.MakeSpellInfoPopup
        (_spell.title, _spell.GetDescription(0, Player.current.level), _spell.iconSpriteBundle, _spell.iconSprite, string.Format(RalteNex.Localization.GetMessage("Hero.LevelRequired"), 1), _spell.runeCost, null);
    }


}
