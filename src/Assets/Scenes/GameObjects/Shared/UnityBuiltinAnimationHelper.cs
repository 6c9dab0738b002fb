/*
 * Forwards event, release and finish reports from this object to the assigned
 * UnityBuiltinAnimation.
 */
using UnityEngine;

public class UnityBuiltinAnimationHelper : MonoBehaviour
{
	public UnityBuiltinAnimation animation;

	public void ReportEvent(string name) {
		animation.Event (name);
	}

	public void ReportRelease () {
		animation.Release ();
	}

	public void ReportFinished () {
		animation.Finished ();
	}
}
