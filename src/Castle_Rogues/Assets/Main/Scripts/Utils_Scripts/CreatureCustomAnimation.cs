using System;

/// <summary>
/// Custom animation holder
/// </summary>
[Serializable]
public struct CreatureCustomAnimation
{
    /// <summary>
    /// Custom action name that called from state
    /// </summary>
    public string name;

    /// <summary>
    /// Played animation
    /// </summary>
    public AnimationBase animation;
}
