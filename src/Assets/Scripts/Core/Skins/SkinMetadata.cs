/*
 * Holds the shop data for each skin and answers lookups over a palette of all skin metadata
 * assets, which is loaded from resources on first use and kept in a static array. Find matches by
 * asset name, the other queries filter by faction or by a caller's predicate, and LogAction
 * records a purchase.
 */
using System;
using System.Collections.Generic;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;
using Random = UnityEngine.Random;

public class SkinMetadata : ScriptableObject
{
    private static SkinMetadata[] _palette;

    public CreatureFaction faction;
    public GameCost cost;
    public IntVector2 offset;
    public float magicScale;
    public SkinEffectMetadata[] effects;

    public string className
    {
        get { return name; }
    }

    /// <summary>
    /// A skin that costs zero counts as a default skin.
    /// </summary>
    public bool isDefault
    {
        get { return cost.value == 0; }
    }

    /// <summary>
    /// Returns the first match in palette order, or null for a null, empty or unknown name.
    /// </summary>
    public static SkinMetadata Find(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        EnsurePalette();

        for (var i = 0; i < _palette.Length; i++)
        {
            if (_palette[i].className == name)
            {
                return _palette[i];
            }
        }

        return null;
    }

    public static List<SkinMetadata> FindCreatureFaction(CreatureFaction faction)
    {
        EnsurePalette();

        var results = new List<SkinMetadata>();

        for (var i = 0; i < _palette.Length; i++)
        {
            if (_palette[i].faction == faction)
            {
                results.Add(_palette[i]);
            }
        }

        return results;
    }

    /// <summary>
    /// With no filter, the result is a copy of the whole palette; either way the list is new, so
    /// sorting it leaves the cached palette order untouched.
    /// </summary>
    public static List<SkinMetadata> FindFilterSort(Predicate<SkinMetadata> filter, Comparison<SkinMetadata> sort = null)
    {
        EnsurePalette();
        var results = new List<SkinMetadata>();

        if (filter != null)
        {
            for (var i = 0; i < _palette.Length; i++)
            {
                if (filter(_palette[i]))
                {
                    results.Add(_palette[i]);
                }
            }
        }
        else
        {
            results = new List<SkinMetadata>(_palette);
        }

        if (sort != null)
        {
            results.Sort(sort);
        }

        return results;
    }

    /// <summary>
    /// Logs the cost, plus a negative amount under diamonds or gold; a 50 diamond skin logs cost 50
    /// and diamonds -50.
    /// </summary>
    public void LogAction(Player player)
    {
        var key = cost.currency == GameCurrency.Diamonds ? "diamonds" : "gold";
        var data = new JObject(3);
        data.Add("id", className);
        data.Add("cost", cost.value);
        data.Add(key, -cost.value);
        player.LogAction("buy.skin", data);
    }

    private static void EnsurePalette()
    {
        if (_palette != null)
        {
            return;
        }

        _palette = Resources.LoadAll<SkinMetadata>("SkinSwf/Metadata");
    }
}
