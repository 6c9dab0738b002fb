/*
 * Fades a spawned amount label while enlarging its target transform, then destroys itself. Each
 * frame, opacity drops by speed times frame time and both scale axes grow by that step times
 * transformFactor, so with speed 1 the fade lasts about one second.
 */
using System.Collections;
using UnityEngine;

namespace BravelandOnline
{
    public class ShopPopupItemSlotAmountAnimation : MonoBehaviour
    {
        public PPOpacityController opacityController;
        public Transform targetTransform;
        public PPTextMesh label;
        public float speed = 1.0f;
        public float transformFactor = 1.0f;

        private IEnumerator Start()
        {
            var scale = targetTransform.localScale;
            while (opacityController.opacity > 0f)
            {
                yield return null;
                var s = speed * Time.deltaTime;
                opacityController.opacity -= s;
                scale.x += s * transformFactor;
                scale.y += s * transformFactor;
                targetTransform.localScale = scale;
            }
            Destroy(gameObject);
        }
    }
}
