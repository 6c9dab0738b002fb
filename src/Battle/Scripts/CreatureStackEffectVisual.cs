using System;
using UnityEngine;

// The visualization of an effect: a copy of the prototype on the stack, in front of the creature or behind it.
[Serializable]
public class CreatureStackEffectVisual
{
    public EffectVisualObject prototype;
    public bool onTop;

    public bool OnTop()
    {
        return onTop;
    }

    public object StartVisualization(CreatureStack stack)
    {
        if (!prototype)
            return null;

        var visual = UnityEngine.Object.Instantiate(prototype);
        var t = visual.transform;
        t.parent = stack.transform;
        t.localPosition = new Vector3(0f, 0f, onTop ? -1f : 1f);
        visual.StartVisualization(stack);
        return visual;
    }

    public void StopVisualization(object cookie, CreatureStack stack)
    {
        var visual = cookie as EffectVisualObject;
        if (visual)
            visual.StopVisualization(stack);
    }
}
