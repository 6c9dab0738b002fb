/*
 * Popup that caches its required Canvas component during Awake.
 */
using UnityEngine;

namespace BravelandOnline {
	[RequireComponent(typeof(Canvas))]
	public class CanvasPopup : Popup {
		protected Canvas _canvas;

		protected override void Awake () {
			base.Awake ();
			_canvas = GetComponent<Canvas> ();
		}
	}
}
