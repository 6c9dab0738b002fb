/*
 * Visual that plays a particle system while an effect lasts. Once stopped, it polls each frame
 * until the particles are gone or no longer alive, then destroys its game object.
 */
using UnityEngine;
using System.Collections;

public class ParticleEffectVisualObject : EffectVisualObject
{
    public ParticleSystem particles;
    public override void StartVisualization(CreatureStack stack){
        particles.Play();
    }

    public override void StopVisualization(CreatureStack stack){
        particles.Stop();
        StartCoroutine("MonitorDestroy");
    }

    private IEnumerator MonitorDestroy(){
        while(true) {
            if(!particles || !particles.IsAlive()){
                Destroy(gameObject);
                break;
            }
            yield return null;
        }
    }
}
