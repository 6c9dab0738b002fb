/*
 * Flat initiative bonus for the listed creatures; the description shows "+N" with no percent sign,
 * followed by the base creature list.
 */
using UnityEngine;
using System.Text;

public class CreaturesInitiativeItemEffect : CreaturesItemEffectBase
{
    public int value;

    private static string s_initiative = "Initiative";

    public override string GetDescription {
        get {
            var str = new StringBuilder();
            str.Append("+" + value.ToString() + " " + ItemEffect.GetTitleType(s_initiative));
            str.Append(" " + base.GetDescription);
            return str.ToString();
        }
    }
    
    public override void Affect(CreatureStack target, CreatureAttributes attributes){
        // Adds value to the stack's initiative attribute without scaling.
        attributes.initiative += value;
    }
}
