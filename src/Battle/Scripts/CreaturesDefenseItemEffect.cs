/*
 * Defense bonus for the listed creatures that raises physical defense, magical defense or both,
 * according to type, with a percent-labeled description.
 */
using UnityEngine;
using System.Text;

public class CreaturesDefenseItemEffect : CreaturesItemEffectBase
{
    public CreatureDefenseItemEffectType type;
    public int value;

    private static string s_physDefense = "PhysDef";
    private static string s_magDefense = "MagDef";
    private static string s_defense = "Defense";

    public override string GetDescription {
        get {
            var str = new StringBuilder();
            str.Append("+" + value.ToString() + "% ");
            // Any type other than Both or Physical falls through to the magical label.
            if(type == CreatureDefenseItemEffectType.Both){
                str.Append(ItemEffect.GetTitleType(s_defense));
            } else if(type == CreatureDefenseItemEffectType.Physical){
                str.Append(ItemEffect.GetTitleType(s_physDefense));
            } else {
                str.Append(ItemEffect.GetTitleType(s_magDefense));
            }
            str.Append(" " + base.GetDescription);
            return str.ToString();
        }
    }

    public override void Affect(CreatureStack target, CreatureAttributes attributes){
        // Both passes both checks, so a value of 5 adds 5 to each defense; the integer value is
        // added directly to the attribute.
        if(type == CreatureDefenseItemEffectType.Physical || type == CreatureDefenseItemEffectType.Both){
            attributes.physicalDefense += value;
        }

        if(type == CreatureDefenseItemEffectType.Magical || type == CreatureDefenseItemEffectType.Both){
            attributes.magicalDefense += value;
        }
    }
}
