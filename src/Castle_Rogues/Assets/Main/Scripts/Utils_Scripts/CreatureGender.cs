using UnityEngine;

/// <summary>
/// Available creature genders
/// </summary>
public enum CreatureGender
{
    /// <summary>
    /// Male creature
    /// </summary>
    Male,

    /// <summary>
    /// Female creature
    /// </summary>
    Female,

    /// <summary>
    /// Lovely babies, old robots, legend heroes, cute things and hightech artificial intelegence things ;)
    /// </summary>
    It
}
