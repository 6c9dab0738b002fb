/*
 * Adds a half-second cross-fade to the base showcase-appear step of IAP popups: the content fades
 * in while a waiting indicator fades out, and the indicator is then destroyed. Both references are
 * optional.
 */
using System.Collections;
using UnityEngine;

namespace BravelandOnline
{
	public abstract class IapOfferPopup : IapSupportPopup
	{
		public PPSprite waitingOpacity;

		public PPOpacityController contentOpacity;

		protected override IEnumerator OnShowcaseAppear (IapShowcase showcase)
		{
			// With neither object assigned the base behaviour is returned unchanged.
			if (!waitingOpacity && !contentOpacity) {
				return base.OnShowcaseAppear (showcase);
			}
			return OnShowcaseAppearRoutine (showcase);
		}

		private IEnumerator OnShowcaseAppearRoutine (IapShowcase showcase)
		{
			// The base step runs to its end before the fade starts.
			IEnumerator e = base.OnShowcaseAppear (showcase);
			if (e != null) {
				while (e.MoveNext ()) {
					yield return e.Current;
				}
			}
			// Time grows by deltaTime after each frame, so x rises from 0 toward 1 but never
			// reaches it inside the loop; the content opacity is set to exactly 1 afterwards.
			float time = 0f;
			while (time < 0.5f) {
				float x = time / 0.5f;
				if ((bool)contentOpacity) {
					contentOpacity.opacity = x;
				}
				if ((bool)waitingOpacity) {
					waitingOpacity.opacity = 1f - x;
				}
				yield return null;
				time += Time.deltaTime;
			}
			if ((bool)contentOpacity) {
				contentOpacity.opacity = 1f;
			}
			if ((bool)waitingOpacity) {
				UnityEngine.Object.Destroy (waitingOpacity.gameObject);
			}
		}
	}
}
