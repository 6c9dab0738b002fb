/*
 * Holds a creature's named animation clips and loads them from resources by creature name. Find
 * tries the retina folder first when the graphics core reports retina, then falls back to the
 * default folder. It accepts the asset only if its className equals the requested name. The static
 * FindClipAsset chains Find with the instance lookup, which returns the first clip with a matching
 * name.
 */
using FTRuntime;
using System;
using UnityEngine;
using RalteNex;

[Serializable]
public class ClipAssetInfo
{
    public string name;
    public SwfClipAsset asset;
    public SwfClipController.LoopModes loopMode;
}

public class CreatureSwf : ScriptableObject
{
    public string className;
    public ClipAssetInfo[] animations;
    public static CreatureSwf Find(string name)
    {
        if (string.IsNullOrEmpty(name))
            return null;
        
        CreatureSwf asset = null;
        if (AutoSingletonBehaviour<PPGraphicsCore>.current.isRetina)
            asset = Utilities.LoadExcludableObject<CreatureSwf>("CreaturesSwf/retina/" + name);

        if (!asset)
            asset = Utilities.LoadExcludableObject<CreatureSwf>("CreaturesSwf/default/" + name);
        // A className that does not match gives null even when the load itself succeeded.
        if (asset != null && asset.className == name)
            return asset;
        else
            return null;
    }

    public ClipAssetInfo FindClipAsset(string name)
    {
        if (string.IsNullOrEmpty(name))
            return null;
        
        // Entries are compared in array order, so with duplicate names the earlier entry wins.
        for (int i = 0; i < this.animations.Length; i++)
        {
            if (this.animations[i].name == name)
                return this.animations[i];
        }

        return null;
    }

    public static ClipAssetInfo FindClipAsset(string creatureSwf, string name)
    {
        if (string.IsNullOrEmpty(creatureSwf))
            return null;

        var swf = Find(creatureSwf);
        if (!swf)
            return null;

        return swf.FindClipAsset(name);
    }
}
