/*
 * Item effect filtered by an explicit creature list, matched by name against each stack's metadata
 * className. A null or empty list matches every stack, and no side test is made. GetDescription
 * joins the creatures' localized titles into readable text.
 */
using UnityEngine;
using System.Text;
using RalteNex;

public class CreaturesItemEffectBase : ItemEffect
{
    public CreatureName[] creatures;

    public override string GetDescription {
        get {
            if(creatures == null || creatures.Length == 0){
                return string.Empty;
            }

            var str = new StringBuilder();
            CreatureMetadata metaData;

            // All entries but the last are handled here, and names without metadata are skipped.
            // For [A, B, C] this gives "A, B", and the last entry is joined with "and".
            for(var i = 0; i < creatures.Length - 1; ++i){
                metaData = CreatureMetadata.Find(creatures[i].name);
                if(metaData == null){
                    continue;
                }

                str.Append("<color=#365f9c>" + metaData.title + "</color>");
                if(i < creatures.Length - 2){
                    str.Append(", ");
                }
            }

            // If the last name has no metadata, the text ends without the "and" part.
            metaData = CreatureMetadata.Find(creatures[creatures.Length - 1].name);
            if(metaData == null){
                return str.ToString();
            }

            if(creatures.Length > 1){
                str.Append(" " + Localization.GetMessage("Common.And") + " <color=#365f9c>" + metaData.title + "</color>");
            } else {
                str.Append("<color=#365f9c>" + metaData.title + "</color>");    
            }

            return str.ToString();
        }
    }
 
    public override bool CanAffect(CreatureStack stack){
        if(creatures == null || creatures.Length == 0){
            return true;
        }

        for(var i = 0; i < creatures.Length; ++i){
            if(creatures[i].name == stack.creature.metadata.className){
                return true;
            }
        }

        return false;
    }
}
