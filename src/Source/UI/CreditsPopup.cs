/*
 * Adds a rotating list of QA names to the credits popup. When _qaContainer has more than one
 * child, each child gets an opacity controller chained to the popup's own, and only the first
 * starts visible. On appear, a coroutine loops forever. It waits _qaWaitTime, cross-fades the
 * current name into the next, and wraps around to the first.
 */
using System.Collections;
using UnityEngine;

namespace BravelandOnline {

	public class CreditsPopup : CreditsPopupBase {
		[SerializeField]
		private Transform _qaContainer;
		[SerializeField]
		private float _qaWaitTime = 3f;

		private PPOpacityController[] _names;

		protected override void OnConfigure () {
			base.OnConfigure();

			// With zero or one child, _names stays null and no rotation starts.
			if(_qaContainer.childCount > 1) {
				_names = new PPOpacityController[_qaContainer.childCount];
				for (int i = 0; i < _qaContainer.childCount; i++) {
					var child = _qaContainer.GetChild(i);
					var opacityController = child.gameObject.AddComponent<PPOpacityController>();
					opacityController.opacityController = this.opacityController;
					opacityController.opacity = i == 0 ? 1 : 0;
					opacityController.controllables = new PPTextMesh[] { child.GetComponent<PPTextMesh>() };
					_names[i] = opacityController;
				}
			}
		}

		protected override void OnAppear() {
			base.OnAppear();
			if(_names != null) {
				StartCoroutine(ChangeQACoroutine());
			}
		}

		private IEnumerator ChangeQACoroutine() {
			int currentIndex = 0;
			while (true) {
				yield return new WaitForSeconds(_qaWaitTime);

				// Wraps around; with 3 names, index 2 is followed by 0.
				var targetIndex = (currentIndex + 1) % _names.Length;
				var t = 0f;

				while (t < 1)
                {
					_names[currentIndex].opacity = 1 - t;
					_names[targetIndex].opacity = t;
					yield return null;
                    // Doubling the frame time makes each cross-fade last about 0.5 s.
                    t += 2 * Time.deltaTime;
				}

				_names[currentIndex].opacity = 0;
				_names[targetIndex].opacity = 1;
				currentIndex = targetIndex;
			}
		}
    }
}
