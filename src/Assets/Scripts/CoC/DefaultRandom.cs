/*
 * Implements IRandom by passing each call to UnityEngine.Random, so every user shares one global
 * random state.
 */
using UnityEngine;

// IRandom over the engine's global random.
public sealed class DefaultRandom : IRandom
{
    /// <summary>
    /// One shared instance, because the class holds no state of its own.
    /// </summary>
    public static readonly DefaultRandom instance = new DefaultRandom();

    public float value
    {
        get { return Random.value; }
    }

    public float Range(float min, float max)
    {
        return Random.Range(min, max);
    }

    /// <summary>
    /// UnityEngine's integer Range excludes max, so Range(0, 3) returns 0, 1 or 2.
    /// </summary>
    public int Range(int min, int max)
    {
        return Random.Range(min, max);
    }
}
