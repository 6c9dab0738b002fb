/*
 * Reports signalEvent as its event and is always finished, so a sequence can read the event
 * without waiting.
 */
using UnityEngine;

public class SignalAnimation : AnimationBase
{
    public string signalEvent;

    public override string currentEvent
    {
        get { return signalEvent; }
    }
    public override bool isFinished
    {
        get { return true; }
    }
}
