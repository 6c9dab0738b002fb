/*
 * Holds coin and clock sprites. It can fade a sprite's opacity frame by frame over tweenTime
 * seconds and switch the coin sprite's animation by name.
 */
namespace BravelandOnline
{
    using System.Collections;
    using PPTech;
    using UnityEngine;

    public class DungeonIcons : MonoBehaviour
    {
        public PPSprite coinSprite;
        public PPSprite clockSprite;

        public float tweenTime = 0.5f;

        private static YieldInstruction waitEOF = new WaitForEndOfFrame();

        public void TweenOpacity(PPSprite sprite, float to)
        {
            // The coroutine runs on the sprite itself. A second call on the same sprite starts
            // another fade without stopping the first.
            if (sprite)
                sprite.StartCoroutine(TweenOpacity_(sprite, to, this.tweenTime));
        }

        private static IEnumerator TweenOpacity_(PPSprite sprite, float to, float time)
        {
            // The duration is clamped to at least 1/60 s so that the step never divides by zero.
            // For example, with time 0.5 and 30 ms frames, t grows by 0.06 per frame.
            time = Mathf.Max(time, 1f / 60);
            float from = sprite.opacity;
            float t = 0;

            while (t < 1)
            {
                t = Mathf.Clamp01(t + Time.deltaTime / time);
                sprite.opacity = Mathf.Lerp(from, to, t);

                yield return waitEOF;
            }
        }

        public void SetCoins(string nameSprite)
        {
            this.coinSprite.Play(nameSprite);
        }
    }
}
