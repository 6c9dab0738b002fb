using System;

/// <summary>
/// Some name holder
/// </summary>
[Serializable]
public struct CreatureName
{
    /// <summary>
    /// A default value leaves name null rather than an empty string.
    /// </summary>
    public string name;
}
