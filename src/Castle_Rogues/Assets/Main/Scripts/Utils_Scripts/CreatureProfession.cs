/*
 * Four creature professions, valued 0 to 3; Archer is the default.
 */
#region Using Directives


using UnityEngine;

#endregion

public enum CreatureProfession
{
    Archer,
    Defender,
    Mage,
    Warrior
}
