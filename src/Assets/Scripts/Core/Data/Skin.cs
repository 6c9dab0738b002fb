/*
 * Loads a skin asset by key and class name, trying the retina folder on retina displays and then
 * the default folder, and returns it only when its className equals the requested name.
 */
using FTRuntime;
using UnityEngine;
using RalteNex;

public class Skin : ScriptableObject
{
    public const string MapKey = "map";
    public const string BattleKey = "battle";

    public string className;
    public SwfClipAsset idleAnimation;
    public SwfClipAsset rareAnimation;
    public SwfClipAsset castSpellAnimation;
    public SwfClipAsset walkAnimation;

    /// <summary>
    /// A null or empty name returns null without loading anything.
    /// </summary>
    public static Skin Find(string key, string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        Skin skin = null;        

        if (AutoSingletonBehaviour<PPGraphicsCore>.current.isRetina)
        {
            skin = Utilities.LoadExcludableObject<Skin>("SkinSwf/" + key + "_retina/" + name);
        }

        if (!skin)
        {
            skin = Utilities.LoadExcludableObject<Skin>("SkinSwf/" + key + "_default/" + name);
        }

        if (skin != null && skin.className == name)
        {
            return skin;
        }

        return null;
    }
}
