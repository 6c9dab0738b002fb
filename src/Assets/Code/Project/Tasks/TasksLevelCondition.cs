/*
 * Restricts a task to players whose level is at least minLevel and at most maxLevel. A maxLevel of
 * -1 means there is no upper bound.
 */
using BravelandOnline.Core;
using UnityEngine;

public abstract class TasksLevelCondition : TasksBase
{
    public int minLevel;
    public int maxLevel;

    protected override bool Condition()
    {
        if (!base.Condition()) return false;
        if (Player.current.level < minLevel) return false;
        if (maxLevel != -1 && Player.current.level > maxLevel) return false;
        return true;
    }
}
