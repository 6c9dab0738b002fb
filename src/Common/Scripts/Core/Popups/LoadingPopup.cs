/*
 * Modal loading indicator driven by a state machine of coroutines. Activate either waits out the
 * remaining waitTime or starts appearing; the popup then fades in, stays Showing for at least
 * minimumShowTime and settles in Idle. Close requests made before it is shown are deferred through
 * _close. Notify swaps the loading message for a finish message that must be dismissed with its
 * button, because Close does nothing while _finish is set. One state coroutine runs at a time
 * through _currentCoroutine, while the optional cancel button slides in or out on its own routine.
 */
using System;
using System.Collections;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	public class LoadingPopup : Popup
	{
		private enum State
		{
			None,
			Waiting,
			Appearing,
			Showing,
			Idle,
			Finishing,
			Disappearing
		}

		[SerializeField]
		private Transform _roller;

		[SerializeField]
		private PPTextMesh _messageLabel;

		[SerializeField]
		private PPButtonBase _cancelButton;

		[SerializeField]
		private PPOpacityController _cancelButtonOpacity;

		[SerializeField]
		private PPOpacityController _messageOpacity;

		[SerializeField]
		private PPSprite _finishImage;

		[SerializeField]
		private PPTextMesh _finishLabel;

		[SerializeField]
		private PPButtonBase _finishButton;
		
		[SerializeField]
		private PPOpacityController _finishOpacity;

		/// <summary>
		/// Current phase; the cancel handler, Notify and DoClose all branch on it, and each
		/// coroutine sets it on entry.
		/// </summary>
		private LoadingPopup.State _state;

		private bool _close;

		private bool _finish;

		private bool _isCancellable;
		
		private IEnumerator _cancelTransformRoutine;

		/// <summary>
		/// OnConfigure overwrites this with the configure time, which Activate subtracts from
		/// waitTime.
		/// </summary>
		private float _createdTime = 0.5f;

		public float waitTime { get; set; }

		public float minimumShowTime { get; set; }

		public string message
		{
			get
			{
				return this._messageLabel.text ?? string.Empty;
			}
			set
			{
				this._messageLabel.text = (value ?? string.Empty);
			}
		}

		public bool isCancellable
		{
			get
			{
				return this._isCancellable;
			}
			set
			{
				if (value == this._isCancellable)
				{
					return;
				}
				this._isCancellable = value;
				// The cancel handler is installed only once, and it fires onCancel only while
				// Showing or Idle with no finish or close pending.
				if (value && this._cancelButton.Tap == null)
				{
					this._cancelButton.Tap = delegate (PPButtonBase b)
					{
						if ((this._state == LoadingPopup.State.Showing || this._state == LoadingPopup.State.Idle) && !this._finish && !this._close && this.onCancel != null)
						{
							this.onCancel(this);
						}
					};
				}
				this._cancelButton.IsEnabled = value;
				this.RefreshCancelable();
			}
		}
		
		private void RefreshCancelable()
		{
			if (this._state == LoadingPopup.State.None || this._state == LoadingPopup.State.Waiting)
			{
				// Before the popup starts appearing, the layout changes at once; after that, a
				// single routine animates it.
				this.SetCancelable((!this._isCancellable) ? 0f : 1f);
				return;
			}
			if (this._cancelTransformRoutine == null)
			{
				base.StartCoroutine(this._cancelTransformRoutine = this.RefreshCancelableRoutine());
			}
		}
		
		private IEnumerator RefreshCancelableRoutine()
		{
			for (;;)
			{
				// Reads _isCancellable every frame, so flipping it mid-slide reverses the
				// direction; at 2 units per second a full slide takes 0.5 s.
				float t = this._cancelButtonOpacity.opacity;
				if (this._isCancellable)
				{
					if (t >= 1f)
					{
						break;
					}
					t = Mathf.Min(1f, t + Time.deltaTime * 2f);
				}
				else
				{
					if (t <= 0f)
					{
						break;
					}
					t = Mathf.Max(0f, t - Time.deltaTime * 2f);
				}
				this.SetCancelable(t);
				yield return null;
			}
			this._cancelTransformRoutine = null;
		}
		
		private void SetCancelable(float v)
		{
			Transform labelTransform = this._messageLabel.transform;
			Vector3 localPosition = labelTransform.localPosition;
			// At v 0 the label sits at -79 and the roller at 24; at v 1 they rise to -13 and 67
			// and the cancel button is fully visible.
			localPosition.y = Mathf.Lerp(-79f, -13f, v);
			labelTransform.localPosition = localPosition;
			localPosition = this._roller.localPosition;
			localPosition.y = Mathf.Lerp(24f, 67f, v);
			this._roller.localPosition = localPosition;
			this._cancelButtonOpacity.opacity = v;
		}

		public Action<LoadingPopup> onClose { get; set; }

		public Action<LoadingPopup> onCancel { get; set; }

		public static LoadingPopup Create(string message, float waitTime = 0.5f, float minimumShowTime = 1f)
		{
			LoadingPopup loadingPopup = (LoadingPopup)Spawn(Resources.Load<LoadingPopup>("Prefabs/LoadingPopup"));
			loadingPopup.message = message;
			loadingPopup.waitTime = waitTime;
			loadingPopup.minimumShowTime = minimumShowTime;
			return loadingPopup;
		}

		public override void Close()
		{
			// While a finish message is showing, closing waits for the finish button, which clears
			// _finish first.
			if (!this._finish)
			{
				base.Close();
			}
		}

		public void Notify(string message, string icon)
		{
			if (!(this._close || this._state == LoadingPopup.State.Disappearing || this._finish))
			{
				this._finish = true;
				this._finishLabel.text = PPText.WrapRich(message ?? string.Empty, 20);
				this._finishImage.Play(icon);
				// Before appearing, the finish content is switched in directly, so the popup
				// appears already showing it. While Showing or Idle, the running coroutine,
				// including any remaining minimum show time, is replaced by the finish animation.
				// In Appearing only _finish is set, and IdleCoroutine acts on it later.
				if (this._state == LoadingPopup.State.Waiting || this._state == LoadingPopup.State.None)
				{
					this._finishOpacity.opacity = 1f;
					this._messageOpacity.opacity = 0f;
				}
				else if (this._state == LoadingPopup.State.Idle || this._state == LoadingPopup.State.Showing)
				{
					if (this._currentCoroutine != null)
					{
						base.StopCoroutine(this._currentCoroutine);
						this._currentCoroutine = null;
					}
					base.StartCoroutine(this._currentCoroutine = this.FinishCoroutine());
				}
			}
		}

		private IEnumerator FinishCoroutine()
		{
			this._state = LoadingPopup.State.Finishing;
			// The duration scales with how much of the finish content is still to fade in: from
			// opacity 0 it takes 0.5 s, from 0.6 it takes 0.2 s, and at 1 the loop is skipped.
			float animationTime = Mathf.Clamp01(1f - this._finishOpacity.opacity) * 0.5f;
			if (animationTime > Mathf.Epsilon) {
				float startOp1 = this._finishOpacity.opacity;
				float startOp2 = this._messageOpacity.opacity;
				for (float time = 0f; time < animationTime; time += Time.deltaTime)
				{
					this._finishOpacity.opacity = Mathf.Lerp(startOp1, 1f, time / animationTime);
					this._messageOpacity.opacity = Mathf.Lerp(startOp2, 0f, time / animationTime);
					yield return null;
				}
			}
			this._finishOpacity.opacity = 1f;
			this._messageOpacity.opacity = 0f;
			this._finishButton.IsEnabled = true;
			this._finishButton.Tap = delegate (PPButtonBase b)
			{
				this._finish = false;
				this.Close();
			};
		}

		protected override void OnConfigure()
		{
			this._createdTime = Time.time;
		}

		protected override void OnClose()
		{
			if (this.onClose != null)
			{
				this.onClose(this);
			}
		}

		protected override void Activate()
		{
			if (this._state == LoadingPopup.State.None)
			{
				// Time already spent since configuration counts towards the wait: waitTime 0.5
				// with Activate called 0.2 s later leaves 0.3 s.
				this.waitTime -= Time.time - this._createdTime;
				if (this.waitTime > 0f && !this._finish)
				{
					base.StartCoroutine(this._currentCoroutine = this.WaitCoroutine());
				}
				else
				{
					base.StartCoroutine(this._currentCoroutine = this.AppearCoroutine());
				}
			}
		}

		private IEnumerator WaitCoroutine()
		{
			this._state = LoadingPopup.State.Waiting;
			// A Notify during the wait ends it early.
			for (float time = 0f; time < this.waitTime && !this._finish; time += Time.deltaTime)
			{
				yield return null;
			}
			base.StartCoroutine(this._currentCoroutine = this.AppearCoroutine());
		}

		protected override IEnumerator AppearCoroutine()
		{
			this._state = LoadingPopup.State.Appearing;
			float startOpacity = Mathf.Epsilon;
			yield return null;
			this.BeginAppear();
			this.opacityController.opacity = startOpacity;
			Transform tr = base.transform;
			GC.Collect();
			int counter = 0;
			// Waits one frame at a time while Utilities.WaitFps keeps returning true for the
			// counter, then fades in over 0.2 s.
			do
			{
				yield return null;
			}
			while (Utilities.WaitFps(ref counter));
			this.SetZ(tr);
			Popup.AddFade(tr);
			for (float time = Time.deltaTime; time < 0.2f; time += Time.deltaTime)
			{
				float t = time / 0.2f;
				this.opacityController.opacity = Mathf.Lerp(startOpacity, 1f, t);
				yield return null;
			}
			this.EndAppear();
			base.StartCoroutine(this._currentCoroutine = this.IdleCoroutine());
		}

		private IEnumerator IdleCoroutine()
		{
			this._state = LoadingPopup.State.Showing;
			for (float time = 0f; time < this.minimumShowTime; time += Time.deltaTime)
			{
				yield return null;
			}
			// A finish requested during Appearing or Showing plays once the minimum show time has
			// passed; otherwise any deferred close is carried out now.
			if (this._finish)
			{
				base.StartCoroutine(this._currentCoroutine = this.FinishCoroutine());
				yield break;
			}
			this._state = LoadingPopup.State.Idle;
			this._currentCoroutine = null;
			if (this._close)
			{
				base.StartCoroutine(this._currentCoroutine = this.DisappearCoroutine());
			}
			yield break;
		}

		protected override IEnumerator DisappearCoroutine()
		{
			this._state = LoadingPopup.State.Disappearing;
			Popup.RemoveFade(base.transform);
			this.BeginDisappear();
			float startOpacity = this.opacityController.opacity;
			// The fade-out time is proportional to the current opacity: 0.2 s when fully shown,
			// 0.1 s at half.
			float appearTime = 0.2f * startOpacity;
			for (float time = 0f; time < appearTime; time += Time.deltaTime)
			{
				float t = time / appearTime;
				this.opacityController.opacity = Mathf.Lerp(startOpacity, 0f, t);
				yield return null;
			}
			this.EndDisappear();
			yield break;
		}

		protected override void DoClose()
		{
			// onClose fires on every DoClose call, including one that is only deferred through
			// _close.
			this.OnClose();
			// Before appearing, the popup is removed at once without fading; in Idle or Finishing
			// it fades out; otherwise _close is set and IdleCoroutine performs the close after the
			// minimum show time.
			if (this._state == LoadingPopup.State.Waiting || this._state == LoadingPopup.State.None)
			{
				if (this._currentCoroutine != null)
				{
					base.StopCoroutine(this._currentCoroutine);
					this._currentCoroutine = null;
				}
				this._state = LoadingPopup.State.Disappearing;
				Popup.RemoveFade(base.transform);
				this.BeginDisappear();
				this.EndDisappear();
			}
			else if (this._state == LoadingPopup.State.Idle || this._state == LoadingPopup.State.Finishing)
			{
				if (this._currentCoroutine != null)
				{
					base.StopCoroutine(this._currentCoroutine);
					this._currentCoroutine = null;
				}
				base.StartCoroutine(this._currentCoroutine = this.DisappearCoroutine());
			}
			else
			{
				this._close = true;
			}
		}
	}
}
