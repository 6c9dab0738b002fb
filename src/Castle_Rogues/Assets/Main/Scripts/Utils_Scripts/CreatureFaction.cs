#region Using Directives


using UnityEngine;

#endregion

/// <summary>
/// Creature faction enum
/// </summary>
public enum CreatureFaction
{
    /// <summary>
    /// Some undefined faction (probably problem with configs)
    /// </summary>
    Unknown = 0,

    /// <summary>
    /// The Kingdom of Knights
    /// </summary>
    Knights,

    /// <summary>
    /// Magic Academy of Shadows
    /// </summary>
    Academy,

    /// <summary>
    /// Brethil of Freedom
    /// </summary>
    Pirates,

    /// <summary>
    /// Jungle of Wild Wood
    /// </summary>
    Rogues,

    /// <summary>
    /// Kurgan of Shadows
    /// </summary>
    Undead,

    /// <summary>
    /// Camp of Orcs
    /// </summary>
    Orcs,

    /// <summary>
    /// Blue Hall of Deep
    /// </summary>
    Northern,

    /// <summary>
    /// Forest of Blood
    /// </summary>
    Elves,

    /// <summary>
    /// Castle of Madness
    /// </summary>
    Demons,

    /// <summary>
    /// Steampunk Workshop
    /// </summary>
    Dwarf
}
