using System.Collections;
using UnityEngine;

// A script on the battle scene's object that joins in the battle's phases; BattleScene runs them in order.
public abstract class BattleSceneScript : MonoBehaviour
{
    public enum Phase
    {
        Configure,
        Loaded,
        Show,
        Start,
        StartRound,
        Win,
        Lose,
        ConfigureBattleResult,
    }

    public IEnumerator Run(Phase phase)
    {
        switch (phase)
        {
            case Phase.Configure: return OnConfigure();
            case Phase.Loaded: return OnLoaded();
            case Phase.Show: return OnShow();
            case Phase.Start: return OnStart();
            case Phase.StartRound: return OnStartRound();
            case Phase.Win: return OnWin();
            case Phase.Lose: return OnLose();
            default: return OnConfigureBattleResult();
        }
    }

    public virtual void InitializeCreatureStack(CreatureStack stack)
    {
    }

    public virtual IEnumerator OnCreatureMoved(CreatureStack stack)
    {
        return null;
    }

    public virtual void OnCreatureAfterDeath(CreatureStack stack, CreatureStack killer, ActionBase action, AnimationSequence animationSequence)
    {
    }

    // Before the armies are placed: choose obstacles and the like.
    protected virtual IEnumerator OnConfigure()
    {
        return null;
    }

    // After the armies are placed.
    protected virtual IEnumerator OnLoaded()
    {
        return null;
    }

    // When the field is shown, before the first round.
    protected virtual IEnumerator OnShow()
    {
        return null;
    }

    protected virtual IEnumerator OnStart()
    {
        return null;
    }

    protected virtual IEnumerator OnStartRound()
    {
        return null;
    }

    protected virtual IEnumerator OnWin()
    {
        return null;
    }

    protected virtual IEnumerator OnLose()
    {
        return null;
    }

    protected virtual IEnumerator OnConfigureBattleResult()
    {
        return null;
    }
}
