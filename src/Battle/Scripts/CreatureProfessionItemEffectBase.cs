/*
 * Item effect that reaches only stacks of chosen professions within an inclusive level band, and
 * renders that condition as localized text. GetDescription builds the tooltip fragment, and
 * CanAffect matches against each stack's creature metadata. CanAffect replaces the base side test,
 * so stacks of either side can qualify.
 */
using UnityEngine;
using System;
using System.Text;
using RalteNex;

public class CreatureProfessionItemEffectBase : ItemEffect
{
    public CreatureProfession[] professions;
    public int minLevel;
    public int maxLevel;

    public override string GetDescription{
        get{
            var levelWord = Localization.GetMessage("Common.LevelGenitive");
            // An array of exactly four professions is written with the localized "All" word
            // instead of a list of names.
            if(professions.Length == 4){
                var word = Localization.GetMessage("CreatureFactionItemEffectBase.All");
                if(minLevel == maxLevel){
                    return word + " " + minLevel.ToString() + " " + levelWord;
                } else {
                    return word + String.Format(" {0}-{1} ", minLevel.ToString(), maxLevel.ToString() + levelWord);
                }
            } else {
                var str = new StringBuilder();
                // Names are colored and comma-separated; for [A, B] with levels 2 to 3 this yields
                // "A, B 2-3 " followed by the level word.
                for(var i = 0; i < professions.Length; ++i){
                    str.Append("<color=#365f9c>" + GetTitleProfession(professions[i]) + "</color>");
                    if(i < professions.Length - 1){
                        str.Append(", ");
                    }
                }
                
                if(minLevel == maxLevel){
                    str.Append(String.Format(" {0} ", minLevel) + levelWord);
                } else {
                    str.Append(String.Format(" {0}-{1} ", minLevel, maxLevel) + levelWord);
                }

                return str.ToString();
            }
        }
    }

    private string GetTitleProfession(CreatureProfession profession){
        return Localization.GetMessage(
            "CreatureAttributes." + profession.ToString() + ".Title"
        );
    }
    
    public override bool CanAffect(CreatureStack stack){
        // Returns true on the first profession that matches with a level in [minLevel, maxLevel].
        // An empty array yields false, and a null one throws on Length.
        for(var i = 0; i < professions.Length; ++i){
            var metaData = stack.creature.metadata;
            if(professions[i] == metaData.profession && minLevel <= metaData.level && metaData.level <= maxLevel) {
                return true;
            }
        }

        return false;
    }
}
