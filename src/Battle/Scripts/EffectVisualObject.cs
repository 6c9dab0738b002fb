using UnityEngine;

// The object shown on a stack while an effect with a visualization lasts.
public abstract class EffectVisualObject : MonoBehaviour
{
    public abstract void StartVisualization(CreatureStack stack);

    public abstract void StopVisualization(CreatureStack stack);
}
