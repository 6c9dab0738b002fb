/*
 * Base class for the contents of a complex item offer, with a factory keyed by string. The static
 * constructor maps each "itemType" key to a builder for its subclass, and GetType returns a new
 * instance for a known key or null otherwise. The owning offer calls ReadData, which runs the
 * subclass's LoadData, and then calls ReadDataCompleted once its own checks pass. Virtual members
 * supply defaults for count text, hints, dynamic pricing and buy availability.
 */
using System.Collections;
using System.Collections.Generic;
using BravelandOnline.Core;
using UnityEngine;
using RalteNex;

public abstract class ComplexBundleType
{
    private delegate ComplexBundleType Builder();
    /// <summary>
    /// Filled once by the static constructor and only read afterwards. Registering a key again
    /// would replace the earlier builder.
    /// </summary>
    private static Dictionary<string, Builder> types;

    public abstract string id { get; }
    public abstract bool hasHint { get; }
    public abstract string title { get; }

    protected abstract bool LoadData(int offerId, int parentOfferId, LitJson.JObject obj);
    public abstract void WriteData(LitJson.JObject obj);
    public abstract void SetIcon(PPSprite sprite, FTRuntime.SwfClip clip, Material material);
    public abstract IEnumerator Apply(GameCost? cost, ValueRef<bool> valueRef, int offerId);
    public abstract LitJson.JObject Log();
    public abstract GameCost? GetPreferredCost(GameCurrency currency);

    static ComplexBundleType()
    {
        types = new Dictionary<string, Builder>();
        InitializeType<ComplexBundleChest>("chest");
        InitializeType<ComplexBundleCreature>("creature");
        InitializeType<ComplexBundleCreaturePlayer>("creaturePlayer");
        InitializeType<ComplexBundleGold>("gold");
        InitializeType<ComplexBundleDiamond>("diamond");
        InitializeType<ComplexBundleItem>("item");
        InitializeType<ComplexBundleScroll>("scroll");
        InitializeType<ComplexBundleItemResource>("resource");
        InitializeType<ComplexBundleSpell>("spell");
        InitializeType<ComplexBundleItemAmulet>("itemAmulet");
        InitializeType<ComplexBundleSuitableItem>("suitableItem");
        InitializeType<ComplexBundleBlessing>("blessing");
        InitializeType<ComplexBundleSkin>("skin");
        InitializeType<ComplexBundleChestResources>("chestResources");
        InitializeType<ComplexBundleChestRandom>("chestRandom");
    }

    protected ComplexBundleType()
    {
    }

    static void InitializeType<T>(string type) where T : ComplexBundleType, new()
    {
        types[type] = delegate
        {
            T bundleType = new T();
            return bundleType;
        };
    }

    public static ComplexBundleType GetType(string type)
    {
        if (string.IsNullOrEmpty(type))
        {
            return null;
        }
        
        Builder builder = null;
        if (types.TryGetValue(type, out builder))
        {
            // Each call builds a new instance, so offers never share bundle state.
            return builder();
        }

        return null;
    }

    public virtual bool spendCost
    {
        get { return true; }
    }

    public bool ReadData(int offerId, int parentOfferId, LitJson.JObject obj)
    {
        // Subclasses implement the protected LoadData, and callers go through this public wrapper.
        if (!LoadData(offerId, parentOfferId, obj))
        {
            return false;
        }

        return true;
    }

    public virtual void ReadDataCompleted(int offerId, int baseOfferId)
    {
    }

    public virtual int dynamicValue
    {
        // With the default of 0, ComplexItemOffer's dynamic price equals its priceValue.
        get { return 0; }
    }

    public virtual bool SetCountText(PPTextMesh text)
    {
        // By default the count text is hidden by setting its opacity to zero, and false is
        // returned.
        text.opacity = 0.0f;
        return false;
    }

    public virtual void SetHint()
    {
    }

    public virtual bool isAvailableBuy
    {
        get { return true; }
    }

    public virtual string unavailableText
    {
        get { return string.Empty; }
    }

    public virtual bool enabledUnavailableButton
    {
        get { return false; }
    }

    public virtual void OnUnavailableBuy(Popup close)
    {

    }
}
