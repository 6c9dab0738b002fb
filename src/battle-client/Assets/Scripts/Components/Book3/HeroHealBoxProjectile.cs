/*
 * Shows and hides a projectile by fading its opacity and toggling its animator. Before Unity's
 * Start runs, Show and Hide set opacity to 1 or 0 at once. After Start, they launch a coroutine
 * that moves opacity by Time.deltaTime / appearTime each frame, first stopping any fade still
 * running so two never fight. _animation holds the running fade and is cleared when it finishes;
 * isHiding reads it.
 */
using System.Collections;
using UnityEngine;

namespace Braveland.Book3 {
    public class HeroHealBoxProjectile : ProjectileBase {

        // Fields ------------------------------------------------------------------
        public PPOpacityController opacityController;
        public Animator animator;
        public float appearTime = 0.5f;

        private bool _visible;
        private bool _started;
        private IEnumerator _animation;

        // Properties --------------------------------------------------------------
        public override bool isHiding {
            get {
                if (_visible) {
                    return false;
                }
                // Hiding means not visible with a fade still running; once the hide fade ends,
                // this turns false.
                return _animation != null;
            }
        }


        // Methods -----------------------------------------------------------------
        public override void Show() {
            // Repeated Show calls do nothing, so a running fade-in is not restarted.
            if (_visible) {
                return;
            }
            _visible = true;
            animator.enabled = true;

            if (!_started) {
                opacityController.opacity = 1f;
            }
            else {
                if (_animation != null) {
                    StopCoroutine(_animation);
                }
                StartCoroutine(_animation = ShowCoroutine());
            }
        }

        public override void Hide() {
            if (!_visible) {
                return;
            }
            _visible = false;
            animator.enabled = false;

            if (!_started) {
                opacityController.opacity = 0f;
            }
            else {
                if (_animation != null) {
                    StopCoroutine(_animation);
                }
                StartCoroutine(_animation = HideCoroutine());
            }
        }

        private IEnumerator HideCoroutine() {
            // With appearTime 0.5, opacity drops by deltaTime * 2 per frame, a full fade taking
            // about half a second; the first change comes after one yielded frame.
            while (opacityController.opacity > 0f) {
                yield return null;
                opacityController.opacity -= Time.deltaTime / appearTime;
            }
            _animation = null;
        }

        private IEnumerator ShowCoroutine() {
            while (opacityController.opacity < 1f) {
                yield return null;
                opacityController.opacity += Time.deltaTime / appearTime;
            }
            _animation = null;
        }

        // Messages ----------------------------------------------------------------
        private void Start() {
            // If Show was never called before Start, the projectile starts hidden with its
            // animator off.
            _started = true;
            if (!_visible) {
                opacityController.opacity = 0f;
                animator.enabled = false;
            }
        }
    }
}
