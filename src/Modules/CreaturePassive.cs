/*
 * A serializable passive reference whose id builds the localization keys for its title and
 * description.
 */
using System;

[Serializable]
public struct CreaturePassive
{
    public string id;
    public string GetDescription()
    {
        return RalteNex.Localization.GetMessage("Passives." + id + ".Description");
    }
    public string GetTitle()
    {
        return RalteNex.Localization.GetMessage("Passives." + id + ".Title");
    }
}
