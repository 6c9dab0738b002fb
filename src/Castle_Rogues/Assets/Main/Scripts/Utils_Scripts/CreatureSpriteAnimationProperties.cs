using System;

/// <summary>
/// Custom full action animation definition
/// </summary>
[Serializable]
public struct CreatureSpriteAnimationProperties
{
    [PPSpriteProperty] public string name;

    /// <summary>
    /// A default-initialized entry has 0 here.
    /// </summary>
    public float fps;
}
