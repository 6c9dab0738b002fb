/*
 * Collects every opacity-controllable component under this object and registers it with the
 * inherited controller, either during Start or, with scanOnUpdate, on the helper's first frame
 * callback. Scan walks the hierarchy breadth-first through static buffers shared by all instances
 * and clears them afterwards. ScanInternal stops descending at any other PPOpacityController, so
 * that controller's subtree stays its own. Such a controller is registered itself only when its
 * opacityController is unset. Whether the components beside a controller are collected depends on
 * INestedOpacityController.DoesControlSiblings.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BravelandOnline {
	public class AutoOpacityController : PPOpacityController, INestedOpacityController {
		static List<MonoBehaviour> _utilityList = new List<MonoBehaviour>();
		static List<IPPOpacityControllable> _controllablesList = new List<IPPOpacityControllable>();
		static Queue<Transform> _utilityQueue = new Queue<Transform>();

		public bool onlyChildren;
		public bool scanOnUpdate;

		private AutoOpacityControllerHelper _helper;

		private void Awake() {
			if (scanOnUpdate) {
			}
		}

		/// <summary>
		/// Deferred scanning adds a helper that calls Scan once and removes itself; immediate
		/// scanning removes any leftover helper first so it can't scan a second time.
		/// </summary>
		public override void Start() {
			if (_started)
				return;
			if (scanOnUpdate) {
				if (!_helper) {
					_helper = gameObject.AddComponent (typeof(AutoOpacityControllerHelper)) as AutoOpacityControllerHelper;
					_helper.parent = this;
				}
			} else {
				if (_helper) {
					Destroy (_helper);
					_helper = null;
				}
				Scan ();
			}
			base.Start ();
		}

		private void Scan() {
			try {
				_utilityQueue.Enqueue(transform);
				ScanInternal();
				// Grows capacity once up front so the Register loop below doesn't reallocate
				// repeatedly.
				if (_controllables.Capacity < _controllables.Count + _controllablesList.Count) {
					_controllables.Capacity = _controllables.Count + _controllablesList.Count;
				}
				for (int i = 0; i < _controllablesList.Count; i++) {
					Register (_controllablesList [i]);
				}
			} finally {
				_controllablesList.Clear ();
				_utilityQueue.Clear ();
			}
		}

		private void ScanInternal() {
			while (_utilityQueue.Count > 0) {
				Transform t = _utilityQueue.Dequeue ();
				PPOpacityController c = t.GetComponent<PPOpacityController> ();
				// recurse means collect the other components on this transform; children means
				// queue its child transforms.
				bool recurse = true, children = true;
				if (c) {
					children = false;
					INestedOpacityController n = c as INestedOpacityController;
					if (n == null || n.DoesControlSiblings ())
						recurse = false;

					// For this controller, onlyChildren true skips its own sibling components but
					// still walks its children.
					if (c == this) {
						recurse = n.DoesControlSiblings ();
						children = true;
					} else if (!c.opacityController) {
						_controllablesList.Add (c);
					}
				}

				if (recurse) {
					try {
						t.GetComponents<MonoBehaviour> (_utilityList);
						for (int i = 0; i < _utilityList.Count; i++) {
							if (_utilityList [i] == c)
								continue;
							IPPOpacityControllable controllable = _utilityList [i] as IPPOpacityControllable;
							if (controllable != null) {
								_controllablesList.Add (controllable);
							}
						}
					} finally {
						_utilityList.Clear ();
					}
				}
				if (children) {
					for (int i = 0, e = t.childCount; i < e; i++) {
						_utilityQueue.Enqueue (t.GetChild (i));
					}
				}
			}
		}

		bool INestedOpacityController.DoesControlSiblings() {
			return !onlyChildren;
		}

		/// <summary>
		/// Added at runtime by Start when scanOnUpdate is set; whichever of Update or LateUpdate
		/// runs first calls Scan and then destroys the helper.
		/// </summary>
		class AutoOpacityControllerHelper : MonoBehaviour {
			public AutoOpacityController parent;

			void Update () {
				if (parent)
					parent.Scan ();
				Destroy (this);
			}

			void LateUpdate () {
				if (parent)
					parent.Scan ();
				Destroy (this);
			}
		}
	}
}
