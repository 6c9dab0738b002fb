/*
 * Visual that fades its opacity in when an effect starts and out when it ends, then destroys its
 * game object. Both fades run at 1/appearTime per second, so 0.5 seconds gives 2 per second.
 */
using UnityEngine;
using System.Collections;

public class SimpleEffectVisualObject : EffectVisualObject
{
    public PPOpacityController opacityController;
    public float appearTime;

    public override void StartVisualization(CreatureStack stack){
        StartCoroutine("Appear");
    }

    public override void StopVisualization(CreatureStack stack){
        // Stopping the running Appear first keeps it from raising opacity while Hide lowers it.
        StopAllCoroutines();
        StartCoroutine("Hide");
    }

    private IEnumerator Appear(){
        // A near-zero appearTime skips fading and also avoids dividing by zero.
        if(appearTime <= Mathf.Epsilon){
            opacityController.opacity = 1;
            yield break;
        }

        var opacityPerSec = 1f / appearTime;
        while(opacityController.opacity < 1){
            yield return null;
            opacityController.opacity += Time.deltaTime * opacityPerSec;
        }

    }

    private IEnumerator Hide(){
        if(appearTime <= Mathf.Epsilon){
            opacityController.opacity = 0;
            Destroy(gameObject);
            yield break;
        }

        var opacityPerSec = 1f / appearTime;
        while(opacityController.opacity > 0){
            yield return null;
            opacityController.opacity -= Time.deltaTime * opacityPerSec;
        }
        Destroy(gameObject);
    }
}
