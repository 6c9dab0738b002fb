/*
 * Adds a rating window on top of the level window: the cached rating must lie between minRating
 * and maxRating inclusive. There is no special no-limit value for maxRating.
 */
using BravelandOnline.Core;
using UnityEngine;

public abstract class TasksRatingCondition : TasksLevelCondition
{
    public int minRating;
    public int maxRating;

    protected override bool Condition()
    {
        if (!base.Condition()) return false;
        if (Player.current.cache.rating < minRating) return false;
        if (Player.current.cache.rating > maxRating) return false;
        return true;
    }
}
