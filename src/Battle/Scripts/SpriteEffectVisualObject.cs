/*
 * Visual that shows a sprite at full opacity, plays its appear animation and then loops a
 * persistent one. On stop, it fades out over disappearTime and then destroys its game object.
 */
using UnityEngine;
using System.Collections;

public class SpriteEffectVisualObject : EffectVisualObject
{
    public PPSprite sprite;
    [PPSpriteProperty("@sprite")]
    public string appearAnimation;
    [PPSpriteProperty("@sprite")]
    public string persistentAnimation;
    public PPOpacityController opacityController;
    public float disappearTime;

    public override void StartVisualization(CreatureStack stack){
        StartCoroutine("Appear");
    }

    public override void StopVisualization(CreatureStack stack){
        // Stopping Appear first means the persistent animation cannot start once fading has begun.
        StopAllCoroutines();
        StartCoroutine("Hide");
    }

    private IEnumerator Appear(){
        opacityController.opacity = 1;

        sprite.Play(appearAnimation);
        // When a cookie is returned, it is retained while it is polled each frame until finished,
        // then released; without one, the persistent animation starts at once.
        var cookie = sprite.GetCookie();
        
        if(cookie != null){
            cookie.Retain();
            while(!cookie.isFinished){
                yield return null;
            }
            cookie.Release();
        }
        
        sprite.Play(persistentAnimation);
    }

    private IEnumerator Hide(){
        if(disappearTime <= Mathf.Epsilon){
            opacityController.opacity = 0;
            Destroy(gameObject);
            yield break;
        }

        var opacityPerSec = 1f / disappearTime;
        while(opacityController.opacity > 0){
            yield return null;
            opacityController.opacity -= Time.deltaTime * opacityPerSec;
        }
        Destroy(gameObject);
    }
}
